/*
 * Contract over Windows-specific work that view-models reach through VMBase: renaming, creating
 * and removing files and folders, folder browsing, plain and custom message dialogs, command-line
 * arguments, the desktop and programs locations, the TLS setting, the Windows version and firewall
 * rules.
 */
using ObleBex.Models;

namespace ObleBex.Service.Contract
{
    public interface IWindowsPlatformService
    {
        void RenameFile(string sourceLocation, string sourceName, string targetName, bool overwrite = true);
        void CreateDirectory(string path);
        void SoftRemoveAll(string path);
        void RemoveFile(string path, bool ignoreError = false);
        string BrowseForDirectory();
        void ShowMessage(string message, string caption);
        void ShowCustomMessage(string title, string body, EmojiType emoji, bool closeEnabled = true, double width = 420, double height = 326);
        string[] GetCommandLineArguments();
        string GetDesktopLocation();
        string GetProgramsDirectoryLocation();
        bool SetTLS();
        bool GetTLS();
        WindowsVersion GetWindowsVersion();
        void AddFirewallRules();
    }
}
