/*
 * Reads installation facts from local registry values through the registry service and derives
 * install paths from them, combined with names from Paths. IsOutdated uses the stored version,
 * group and expected file count, together with the files on disk, to decide whether an install or
 * update must run.
 */
using ObleBex.Global;
using ObleBex.Service.Contract;
using Dalnolin.Log;
using System;
using System.IO;
using System.Linq;

namespace ObleBex.Service
{
    public class InstallationStatusService : IInstallationStatusService
    {
        readonly IAppRegistryService _appRegistryService;

        public InstallationStatusService(IAppRegistryService appRegistryService)
        {
            _appRegistryService = appRegistryService;
        }

        public bool HasAppEverBeenInstalled()
        {
            string installLocationPath = GetInstallLocationRegValue();
            // Returns true only when the version value parses as an int and the install path is
            // set, exists and holds at least one file or folder.
            return AppInstalledVersion().HasValue && (installLocationPath != null) && Directory.Exists(installLocationPath) && Directory.EnumerateFileSystemEntries(installLocationPath).Any();
        }

        public string GetInstallLocationRegValue()
        {
            return _appRegistryService.LocalRegistry(RegistryKeys.INSTALLATION_FILE_PATH)?.ToString();
        }

        public int GetAmountOfFiles()
        {
            var numAmountOfFiles = 0;
            // A missing value yields 0, which IsOutdated treats as forcing an update. A value that
            // Convert cannot turn into an int throws.
            var regValue = _appRegistryService.LocalRegistry(RegistryKeys.AMOUNT_OF_FILES);
            if (regValue != null)
            {
                numAmountOfFiles = Convert.ToInt32(regValue);
            }

            return numAmountOfFiles;
        }

        public string GetAppLocalDataRegValue()
        {
            return _appRegistryService.LocalRegistry(RegistryKeys.APP_LOCALDATA_PATH)?.ToString();
        }

        public string AppRootFolderLocation()
        {
            var installRegValue = GetInstallLocationRegValue();
            // Path.Combine throws ArgumentNullException when the install location value is
            // missing, so that value must be set before this and the two methods built on it are
            // called.
            return Path.Combine(installRegValue, Paths.AppInstallationDirectoryName);
        }

        public string AppLauncherLocation()
        {
            return Path.Combine(AppRootFolderLocation(), Paths.AppLauncherDirectoryName);
        }

        public string AppExeFilePath()
        {
            return Path.Combine(AppRootFolderLocation(), Paths.AppExeName);
        }

        public string AppPreferredLocalDataFolderLocation()
        {
            // Built from the current user's local application data folder, not from any registry
            // value.
            var defaultDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(defaultDataFolder, Paths.AppInstallationDirectoryName);
        }

        public int? AppInstalledVersion()
        {
            var regValue = _appRegistryService.LocalRegistry(RegistryKeys.INSTALLED_VERSION_NUMBER);
            // A missing or non-numeric value gives null rather than an exception.
            if (regValue != null && int.TryParse(regValue.ToString(), out int numAppInstalledVersion))
            {
                return numAppInstalledVersion;
            }
            return null;
        }

        public string AppInstalledGroup()
        {
            return _appRegistryService.LocalRegistry(RegistryKeys.INSTALLED_VERSION_GROUP)?.ToString();
        }

        public bool IsOutdated(int version, string group)
        {
            var installVersion = AppInstalledVersion();
            var installVersionGroup = AppInstalledGroup();

            // This is a lifted comparison, so with no installed version it is false and a
            // same-group install falls through to the folder checks. Example: installed 5 in group
            // "A" and asked (7, "A") returns true; asked (3, "A") continues.
            var outdated = installVersionGroup == group && installVersion < version;
            if (outdated)
            {
                return true;
            }

            // Any group change counts as outdated, whatever the version numbers are.
            if (installVersionGroup != group)
            {
                return true;
            }

            if (!Directory.Exists(AppRootFolderLocation()))
            {
                return true;
            }

            var amountOfFiles = GetAmountOfFiles();
            if (amountOfFiles > 0)
            {
                // Counts only top-level files, the same way the count is taken after extraction.
                var filesCount = Directory.GetFiles(AppRootFolderLocation()).Count();
                if (amountOfFiles != filesCount)
                {
                    return true;
                }
            }
            else
            {
                Logger.Information("Forced a UI update because amountOfFiles regkey is null! This should happen only one time!");
                return true;
            }

            return false;
        }
    }
}
