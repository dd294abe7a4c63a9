/*
 * Contract for carrying resources and the icon over from the launcher.
 */
namespace ObleBex.Service.Contract
{
    public interface ILauncherMigrationService
    {
        void AddMissingResourcesFromLauncher();
        void MigrateLauncherIcon();
    }
}
