/*
 * Creates and removes the application's launcher shortcuts and writes its icon file to disk.
 * CreateLauncherShortcuts uses CreateShortcut to place the same launcher shortcut on the desktop
 * and in the Programs directory. DeleteLauncherShortcuts removes both files by the same name. All
 * locations come from IWindowsPlatformService and IInstallationStatusService.
 */
using ObleBex.Global;
using ObleBex.Service.Contract;
using Dalnolin.Log;
using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.InteropServices;
using IWshRuntimeLibrary;
using System.Reactive.Linq;
using ObleBex.Resources;

namespace ObleBex.Service
{
    public class DesktopShortcutService : IDesktopShortcutService
    {


        #region fields
        readonly IWindowsPlatformService _windowsPlatformService;
        readonly IProcessHandlingService _processHandlingService;
        readonly IInstallationStatusService _installStatus;

        #endregion
        #region constructor

        public DesktopShortcutService(IWindowsPlatformService windowsPlatformService, IInstallationStatusService installStatus, IProcessHandlingService processHandlingService)
        {
            _windowsPlatformService = windowsPlatformService;
            _processHandlingService = processHandlingService;
            _installStatus = installStatus;
        }

        #endregion


        /// <summary>
        /// Builds shortcutPath\shortcutName.lnk by creating the COM class with the given CLSID and
        /// calling its CreateShortcut through dynamic dispatch. The result is used as IWshShortcut,
        /// filled in and written with Save. Failures are logged and rethrown with their original
        /// stack.
        /// </summary>
        public void CreateShortcut(string shortcutPath, string shortcutName, string targetFileLocation, string targetName, string shortcutIconPath, string shortcutIconName, string shortcutDescription = "")
        {
            try
            {
                string shortcutFullPath = Path.Combine(shortcutPath, shortcutName + ".lnk");
                Logger.Information("shortcut path for creation: " + shortcutFullPath);
                Type t = Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"));
                dynamic shell = Activator.CreateInstance(t);
                IWshShortcut lnk = shell.CreateShortcut(shortcutFullPath);
                lnk.Description = shortcutDescription;
                lnk.IconLocation = Path.Combine(shortcutIconPath, shortcutIconName);
                lnk.TargetPath = Path.Combine(targetFileLocation, targetName);
                Logger.Information("shortcut data: \n\n" + lnk.IconLocation + "\n" + lnk.TargetPath);
                lnk.Save();

            }
            catch(Exception e)
            {
                Logger.Error("Error on shortcut actual creation", e);
                throw;
            }
        }
        //Copy Jurojin Ico for shortcuts icon
        public void CopyAppIcon(string targetLocation, bool overwrite = true)
        {
            // Writes the embedded app icon into targetLocation. With overwrite true, an existing
            // file is removed first; with overwrite false, FileMode.CreateNew throws if the icon
            // file already exists.
            string iconFullLocation = Path.Combine(targetLocation, Paths.AppIconName);
            if (overwrite)
                _windowsPlatformService.RemoveFile(iconFullLocation, false);
            using (var iconFileStream = new FileStream(iconFullLocation, FileMode.CreateNew))
            {
                AppResources.app.Save(iconFileStream);
            }
        }

        /// <summary>
        /// Both shortcuts point at the launcher executable and use it as their icon source. If the
        /// desktop shortcut fails, the Programs shortcut is not attempted, and the user is shown a
        /// message instead of receiving an exception.
        /// </summary>
        public void CreateLauncherShortcuts()
        {
            try
            {
                string exeToLocation = _installStatus.AppLauncherLocation();
                CreateShortcut(_windowsPlatformService.GetDesktopLocation(), Paths.AppShortcutName, exeToLocation, Paths.AppLauncherExeName, exeToLocation, Paths.AppLauncherExeName);
                CreateShortcut(_windowsPlatformService.GetProgramsDirectoryLocation(), Paths.AppShortcutName, exeToLocation, Paths.AppLauncherExeName, exeToLocation, Paths.AppLauncherExeName);
            }
            catch(Exception e)
            {
                Logger.Error("Error creating launcher shortcut", e);
                _windowsPlatformService.ShowMessage("We couldn't create a shortcut for you on the desktop, this is usually related to OneDrive syncing the desktop folder, right click on onedrive=>settings=>backup tab=>manage backups=>click on desktop=>dont backup=>save if this doesnt work, you can always open the app from the installation folder 'Launcher' folder path", "Couldnt create shortcut on desktop");
            }
        }
        /// <summary>
        /// Removes the two .lnk files using the same locations and name that
        /// CreateLauncherShortcuts uses.
        /// </summary>
        public void DeleteLauncherShortcuts()
        {
            _windowsPlatformService.RemoveFile(Path.Combine(_windowsPlatformService.GetDesktopLocation(), Paths.AppShortcutName + ".lnk"), false);
            _windowsPlatformService.RemoveFile(Path.Combine(_windowsPlatformService.GetProgramsDirectoryLocation(), Paths.AppShortcutName + ".lnk"), false);
        }
    }
}
