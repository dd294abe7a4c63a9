/*
 * Contract for creating and deleting the launcher's shortcuts.
 */
namespace ObleBex.Service.Contract
{
    public interface IDesktopShortcutService
    {
        void CreateLauncherShortcuts();
        void DeleteLauncherShortcuts();
    }
}
