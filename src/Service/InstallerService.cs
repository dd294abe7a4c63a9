/*
 * Installs the app on disk, sets up its launcher and uninstalls it. Install runs a list of install
 * steps on a background task: it first empties the previous installation folder. Then each step
 * either unzips an archive or copies a single file into its target directory, after which the
 * downloaded source is deleted. Extraction checks that every archive path stays inside the target,
 * verifies the extracted file count and stores that count in the registry. The installation status
 * service later compares this count with the files on disk. Progress and completion are reported
 * through callbacks, not return values.
 */
using Dalnolin.Log;
using Ionic.Zip;
using ObleBex.Global;
using ObleBex.Screens.InstallUpdates;
using ObleBex.Service.Contract;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ObleBex.Service
{
    public class InstallerService : IInstallerService
    {
        private readonly IWindowsPlatformService _windowsPlatformService;
        private readonly IInstallationStatusService _installStatus;
        private readonly IProcessHandlingService _processHandlingService;
        private readonly IDesktopShortcutService _desktopShortcutService;
        private readonly IAppRegistryService _appRegistryService;

        public InstallerService(
            IWindowsPlatformService windowsPlatformService,
            IInstallationStatusService installStatus,
            IProcessHandlingService processHandlingService,
            IDesktopShortcutService desktopShortcutService,
            IAppRegistryService appRegistryService)
        {
            _windowsPlatformService = windowsPlatformService;
            _installStatus = installStatus;
            _processHandlingService = processHandlingService;
            _desktopShortcutService = desktopShortcutService;
            _appRegistryService = appRegistryService;
        }

        /// <summary>
        /// Returns to the caller at the first await. Any exception is caught into result.Error, and
        /// onFinish runs once in every case, resumed on the caller's synchronization context if
        /// there was one. onProgress is called from the background thread.
        /// </summary>
        public async void Install(List<InstallInfo> installInfo, Action<int> onProgress, Action<InstallResult> onFinish)
        {
            InstallResult result = new InstallResult();

            try
            {
                await Task.Run(() =>
                {
                    // Runs before any step, so the old files are gone even if a later step fails.
                    // A failing step stops the remaining steps and leaves its own download in
                    // place.
                    RemoveInstalled(installInfo);
                    installInfo.ForEach(install =>
                    {
                        if (install.IsExtraction)
                        {
                            Extract(install, onProgress);
                        }
                        else
                        {
                            Copy(install, onProgress);
                        }

                        // Removes downloaded file as we don't need it anymore
                        RemoveDownloaded(install.SourceFilePath);
                    });
                });
            }
            catch (Exception ex)
            {
                result.Error = ex;
            }
            finally
            {
                onFinish?.Invoke(result);
            }
        }

        public void SetupLauncher(string launcherpath)
        {
            try
            {
                if (!Directory.Exists(launcherpath))
                {
                    Directory.CreateDirectory(launcherpath);
                }

                // An existing launcher executable is never replaced. Otherwise the running
                // executable is copied into the folder and renamed to the launcher name.
                if (!File.Exists(Path.Combine(launcherpath, Paths.AppLauncherExeName)))
                {
                    _processHandlingService.CopyCurrentExecutingAssembly(launcherpath);
                    _windowsPlatformService.RenameFile(launcherpath, _processHandlingService.GetExecutingAssemblyName(), Paths.AppLauncherExeName, true);
                }

            }
            catch (Exception ex)
            {
                // Logged and then rethrown, so callers still see the failure.
                Logger.Error("Error setting up launcher", ex);
                throw;
            }
        }

        public void Uninstall(string installLocation, bool deleteConfig)
        {
            try
            {
                // Removes the install location and the launcher shortcuts before the optional
                // config cleanup. An ArgumentException from any of these ends the method quietly,
                // while other exceptions propagate.
                _windowsPlatformService.SoftRemoveAll(installLocation);
                _desktopShortcutService.DeleteLauncherShortcuts();

                if (deleteConfig)
                {
                    // Local data is removed only when the caller asks for it and the registry
                    // records its path.
                    var appLocalData = _installStatus.GetAppLocalDataRegValue();
                    if (appLocalData != null)
                    {
                        _windowsPlatformService.SoftRemoveAll(appLocalData);
                    }
                }
            }
            catch (ArgumentException)
            {
                return;
            }
            catch 
            {
                throw;
            }
        }

        private void Copy(InstallInfo install, Action<int> onProgress)
        {
            onProgress?.Invoke(0);

            if (!Directory.Exists(install.TargetDir))
            {
                Directory.CreateDirectory(install.TargetDir);
            }

            const int BUFFER_SIZE = 1024 * 1024; // 1MB
            byte[] buffer = new byte[BUFFER_SIZE];
            using (var input = new FileStream(install.SourceFilePath, FileMode.Open, FileAccess.Read))
            {
                long len = input.Length;
                // The destination keeps the source file's name inside the target directory.
                string destFilePath = Path.Combine(install.TargetDir, Path.GetFileName(install.SourceFilePath));

                // Delete previous existing file first
                try
                {
                    // The old file must go first because FileMode.CreateNew throws if the
                    // destination already exists.
                    if (File.Exists(destFilePath))
                    {
                        File.Delete(destFilePath);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error on installer Copy method, when trying to delete file " + destFilePath, ex);
                    throw ex;
                }

                // Write data file
                try
                {
                    using (var outfile = new FileStream(destFilePath, FileMode.CreateNew, FileAccess.Write))
                    {
                        long totalRead = 0;
                        int bytesRead = 0;
                        while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            totalRead += bytesRead;
                            // Gives the percentage of bytes copied so far: for a 3 MB file, the
                            // first 1 MB chunk gives 1048576 * 100 / 3145728 = 33. An empty file
                            // never enters the loop, so the division by a zero length is never
                            // reached and only the initial 0 is reported.
                            int progress = (int)((totalRead * 100) / len);

                            outfile.Write(buffer, 0, bytesRead);
                            if (onProgress != null)
                            {
                                onProgress.Invoke(progress);
                            }
                        }
                    }
                    return;
                }
                catch (Exception exc)
                {
                    Logger.Error("Error on installer Copy method, when trying to create file " + destFilePath, exc);
                    throw exc;
                }
            }
        }

        private void Extract(InstallInfo install, Action<int> onProgress)
        {
            using (ZipFile zip = ZipFile.Read(install.SourceFilePath))
            {
                // We don't want to count the status strings as they are not part of the zip
                int amountOfFiles = zip.Count - 1;

                zip.ExtractProgress += (s, e) =>
                {
                    // Only events with a known total are used, which avoids dividing by zero.
                    if (e.TotalBytesToTransfer > 0)
                    {
                        var progress = (int)((e.BytesTransferred / (double)e.TotalBytesToTransfer) * 100);
                        // Example: 1 of 3 bytes gives 33, which is dropped; 2 of 3 gives 66, which
                        // is reported.
                        if ((progress % 2) == 0) // Prevents flooding too frequent progress percentages
                        {
                            onProgress?.Invoke(progress);
                        }
                    }
                };
                // Runs before ExtractAll, so an archive with any escaping entry writes nothing to
                // disk.
                EnsureEntriesStayInside(zip, install.TargetDir);
                zip.ExtractAll(install.TargetDir);

                System.Threading.Thread.Sleep(1000); // Wait one second
                CheckExtractionIsNotMissingFiles(install, amountOfFiles);
                // Stored only after the count check passes. IsOutdated compares this number with
                // the top-level files in the app folder.
                _appRegistryService.AddLocalRegistry(RegistryKeys.AMOUNT_OF_FILES, amountOfFiles);
            }
        }

        private static void EnsureEntriesStayInside(ZipFile zip, string targetDir)
        {
            // An empty target resolves to the current directory. Trailing separators are trimmed
            // so the base and the entries compare in the same form.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(targetDir) ? "." : targetDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Adding the separator keeps a sibling such as C:\App2 from passing as inside C:\App.
            string basePrefix = baseDir + Path.DirectorySeparatorChar;

            foreach (ZipEntry entry in zip)
            {
                string entryPath = Path.GetFullPath(Path.Combine(baseDir, entry.FileName))
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // An entry is accepted only if it resolves to the base itself or to a path below
                // it. The comparison ignores case, as Windows paths do.
                if (!entryPath.Equals(baseDir, StringComparison.OrdinalIgnoreCase)
                    && !entryPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidDataException("Zip entry resolves outside the target directory: " + entry.FileName);
                }
            }
        }

        private static void CheckExtractionIsNotMissingFiles(InstallInfo install, int amountOfFiles)
        {
            try
            {
                // Counts only top-level files in the app folder, not files in subfolders such as
                // Locale.
                var amountOfExtractedFiles = Directory.GetFiles(Path.Combine(install.TargetDir, Paths.AppInstallationDirectoryName)).Count();
                if (amountOfExtractedFiles != amountOfFiles)
                {
                    Logger.Error("Antivirus is deleting one or more files from the installation of Juro UI!");
                    throw new BadStateException("It appears that your antivirus or Windows defender is deleting one or more of the files that need to be installed. Please add an exception for the folder " + (Path.Combine(install.TargetDir, Paths.AppInstallationDirectoryName)) + "\\ and then try again!");
                }
            }
            catch (BadStateException exBadState)
            {
                // Only the count mismatch propagates. Any other failure here, such as a missing
                // folder, is logged and the install carries on.
                throw exBadState;
            }
            catch (Exception ex)
            {
                Logger.Error("Error verifying integrity of zip extractin", ex);
            }
        }

        private static void RemoveInstalled(List<InstallInfo> info)
        {
            // Remove installation folder contents in order to delete all previous files.
            InstallInfo installation = info.FirstOrDefault(i => i.IsSoftwareVersion);
            if (installation != null)
            {
                // Only the folder of the first software-version step is emptied; if there is no
                // such step, nothing is removed.
                EmptyFolder(Path.Combine(installation.TargetDir, Paths.AppInstallationDirectoryName));
            }
        }

        private static void EmptyFolder(string path)
        {
            if (Directory.Exists(path))
            {
                // Deletes the top-level files and the two Locale folders only; other subfolders
                // and their files stay.
                Directory.GetFiles(path).ToList().ForEach(f => File.Delete(f));
                if (Directory.Exists(Path.Combine(path, "Locale")))
                {
                    Directory.Delete(Path.Combine(path, "Locale"), true);
                }

                if (Directory.Exists(Path.Combine(path, "Resources", "Locale")))
                {
                    Directory.Delete(Path.Combine(path, "Resources", "Locale"), true);
                }
            }
        }

        private void RemoveDownloaded(string downloadFileName)
        {
            try
            {
                // A failed removal is only logged, so it never fails the install.
                _windowsPlatformService.RemoveFile(downloadFileName, false);
            }
            catch (Exception ex)
            {
                Logger.Error("Coudn't remove downloaded software", ex);
            }
        }
    }
}
