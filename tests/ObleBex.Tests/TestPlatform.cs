using ObleBex.Models;
using ObleBex.Service;
using ObleBex.Service.Contract;
using System.Collections.Generic;

namespace ObleBex.Tests
{
    /// <summary>The real platform service, but for what needs a screen or the process's command line:
    /// messages and dialogs are recorded, the folder picker and the command line answer what the test set</summary>
    public class TestPlatform : WindowsPlatformService, IWindowsPlatformService
    {
        public List<string> Messages { get; } = new List<string>();
        /// <summary>
        /// Only the program name, as the first command-line argument is, so by default the
        /// installer starts with no options.
        /// </summary>
        public string[] Arguments { get; set; } = { "ObleBex.Installer.exe" };
        public string ChosenFolder { get; set; }

        public new void ShowMessage(string message, string caption) => Messages.Add(caption + ": " + message);

        public new void ShowCustomMessage(string title, string body, EmojiType emoji, bool closeEbaled = true, double width = 420, double height = 326) => Messages.Add(title + ": " + body);

        public new string[] GetCommandLineArguments() => Arguments;

        public new string BrowseForDirectory() => ChosenFolder;
    }
}
