/*
 * Brings an installed launcher up to date by filling in registry entries it may lack and by
 * overwriting the launcher executable with the running one. AddMissingResourcesFromLauncher runs
 * each step in turn. Each registry step writes only when its check on the current value fails.
 * ReplaceLauncher logs its own errors instead of throwing, so a failed file swap never stops the
 * registry steps after it. MigrateLauncherIcon is separate: it repoints the uninstall entry at the
 * launcher executable, deletes the old icon file, and rethrows any error after logging it.
 */
using Dalnolin.Log;
using ObleBex.Global;
using ObleBex.Service.Contract;
using S3Repository.Model;
using System;
using System.IO;
using System.Reflection;

namespace ObleBex.Service
{
    public class LauncherMigrationService : ILauncherMigrationService
    {
        private readonly IWindowsPlatformService _windowsPlatformService;
        private readonly IAppRegistryService _appRegistryService;
        private readonly IInstallationStatusService _installStatus;
        private readonly IBucketStatusService _bucketStatus;

        public LauncherMigrationService(IWindowsPlatformService windowsPlatformService, IAppRegistryService appRegistryService, IInstallationStatusService installStatus,
         IBucketStatusService bucketStatusService)
        {
            _appRegistryService = appRegistryService;
            _installStatus = installStatus;
            _bucketStatus = bucketStatusService;
            _windowsPlatformService = windowsPlatformService;
        }

        public void AddMissingResourcesFromLauncher()
        {
            // The uninstall entry is written only when the value read back fails the
            // ExistsAndHasValue check, so an existing entry is left untouched here.
            if (!RegistryKeys.ExistsAndHasValue(_appRegistryService.GetUninstallRegValue()))
            {
                AddUninstallRegistries();
            }

            ReplaceLauncher();

            _bucketStatus.AddRegistryEntryIfNeeded(new PluginsS3Folder());

            // The local data path is stored only once; later runs keep whatever path was recorded
            // first, even if the preferred location would now differ.
            if (!RegistryKeys.ExistsAndHasValue(_appRegistryService.LocalRegistry(RegistryKeys.APP_LOCALDATA_PATH)))
            {
                var path = _installStatus.AppPreferredLocalDataFolderLocation();

                _appRegistryService.AddLocalRegistry(RegistryKeys.APP_LOCALDATA_PATH, path);
            }

            if (!RegistryKeys.ExistsAndHasValue(_appRegistryService.HasURLProtocol()))
            {
                _appRegistryService.AddUrlProtocol();
            }
        }

        private void AddUninstallRegistries()
        {
            string launcherFolderpath = _installStatus.AppLauncherLocation();

            _appRegistryService.AddUninstallRegistry(launcherFolderpath);
        }

        /// <summary>
        /// Logs and rethrows any error, so callers see failures here, unlike ReplaceLauncher.
        /// </summary>
        public void MigrateLauncherIcon()
        {
            try
            {
                string launcherFolderpath = _installStatus.AppLauncherLocation();
                string exePath = Path.Combine(launcherFolderpath, Paths.AppLauncherExeName);
                using var registryKey = _appRegistryService.GetUninstallRegistryKey();
                if (registryKey != null)
                {
                    object exeLocation = registryKey.GetValue("DisplayIcon");

                    // Rewrites the uninstall entry only when DisplayIcon is set and differs from
                    // the expected launcher path, e.g. "D:\Old\x.exe" against "<launcher
                    // folder>\<AppLauncherExeName>"; a missing or empty value leaves the key
                    // unchanged.
                    if (RegistryKeys.ExistsAndHasValue(exeLocation) && exeLocation.ToString() != exePath)
                    {
                        _appRegistryService.AddUninstallRegistry(launcherFolderpath);
                    }
                }

                string launcherIconPath = Path.Combine(launcherFolderpath, Paths.AppIconName);

                // Deleting the icon ignores errors, so a missing or locked icon file does not fail
                // the migration.
                _windowsPlatformService.RemoveFile(launcherIconPath, true);
            }
            catch (Exception ex)
            {
                Logger.Error("Error migrating launcher icon", ex);

                throw;
            }
        }

        private void ReplaceLauncher()
        {
            try
            {
                string launcherFolderpath = _installStatus.AppLauncherLocation();
                string thisExePath = Assembly.GetExecutingAssembly().Location;
                string thisexefriendlyName = AppDomain.CurrentDomain.FriendlyName;

                // The swap runs only from an installer build: the assembly path must not contain
                // "Launcher" and the friendly name must contain "Installer", so the launcher never
                // overwrites itself.
                if (!thisExePath.Contains("Launcher") && thisexefriendlyName.Contains("Installer"))
                {
                    Logger.Information("As exe is installer will try to replace launcher file");

                    DeleteAndReplaceWithNewLauncher(launcherFolderpath, thisexefriendlyName);
                }
            }

            catch (UnauthorizedAccessException)
            {
                // Access denied usually means the launcher file is in use, so processes named
                // "Launcher" are killed, 500 ms is allowed for them to exit, and the swap is tried
                // once more.
                foreach (var process in System.Diagnostics.Process.GetProcessesByName("Launcher"))
                {
                    try
                    {
                        process.Kill();
                    }
                    catch
                    {
                        // exited already or not ours to kill... the retry below tells
                    }
                }

                System.Threading.Thread.Sleep(500);
                string launcherFolderpath = _installStatus.AppLauncherLocation();
                // The retry copies under the assembly name plus ".exe" rather than the friendly
                // name used on the first attempt.
                string newexeName = Assembly.GetExecutingAssembly().GetName().Name + ".exe";

                try
                {
                    DeleteAndReplaceWithNewLauncher(launcherFolderpath, newexeName);
                }
                catch (Exception ex)
                {
                    Logger.Error("Still after killing processes could not replace exe", ex);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error updating launcher from installer/launcher itself", ex);
            }
        }

        /// <summary>
        /// Clears attributes such as read-only so Delete can succeed; SetAttributes throws if the
        /// launcher file is absent, which ends the swap before anything is copied. The running
        /// executable is then copied into the launcher folder as exeName, e.g. "MyInstaller.exe",
        /// and renamed to AppLauncherExeName. The rename removes any file already at that name
        /// first.
        /// </summary>
        private void DeleteAndReplaceWithNewLauncher(string launcherFolderpath, string exeName)
        {
            string exePath = Path.Combine(launcherFolderpath, Paths.AppLauncherExeName);
            File.SetAttributes(exePath, FileAttributes.Normal);

            File.Delete(exePath);
            string sourceexePath = Path.Combine(launcherFolderpath, exeName);
            File.SetAttributes(Assembly.GetExecutingAssembly().Location, FileAttributes.Normal);

            File.Copy(Assembly.GetExecutingAssembly().Location, sourceexePath, true);

            _windowsPlatformService.RenameFile(launcherFolderpath, exeName, Paths.AppLauncherExeName);

            Logger.Information("Launcher updated succesfully with new Installer");
        }
    }
}
