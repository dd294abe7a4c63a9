// Plain stand-in for the Windows Script Host interop (IWshRuntimeLibrary), which exists only on Windows:
// the shortcut members that DesktopShortcutService sets.
namespace IWshRuntimeLibrary
{
    /// <summary>
    /// Unlike the Windows Script Host IWshShortcut, this stub has no Arguments, WorkingDirectory or
    /// Hotkey.
    /// </summary>
    public interface IWshShortcut
    {
        string Description { get; set; }
        string IconLocation { get; set; }
        string TargetPath { get; set; }
        void Save();
    }
}
