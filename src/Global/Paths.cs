/*
 * Holds fixed file and folder names used to install and launch the app, plus one temporary folder
 * path that is created lazily. None of the members depend on each other.
 */
using System;
using System.IO;

namespace ObleBex.Global{
	public static class Paths{
		private static string _installerDownloadPath;
		public static string TemporaryAppFilesPath {
			get {
				// The path is built on first read and then reused, so every caller in the process
				// gets the same random folder under the temp directory; the folder itself is not
				// created here.
				if (_installerDownloadPath == null)
					_installerDownloadPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
				return _installerDownloadPath;
			}
		}
		public static readonly string InstallerDownloadFileName = "installer.zip";
		public static readonly string AppShortcutName = "Dalnolin";
		public static readonly string AppInstallationDirectoryName = "Dalnolin";
		public static readonly string AppLauncherDirectoryName = "Launcher";
		public static readonly string AppIconName = "dalnolin.ico";
		public static readonly string AppExeName = "DalnolinUI.exe";
		public static readonly string AppLauncherExeName = "Launcher.exe";
		public static readonly string PluginsFolder = "Plugins";
		public static readonly string SkinsFolder = "Skins";
	}
}
