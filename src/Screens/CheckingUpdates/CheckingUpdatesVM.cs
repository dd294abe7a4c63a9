using ObleBex.Base;
using ObleBex.Models;
using ObleBex.Screens.DownloadUpdates;
using ObleBex.Screens.Launch;
using ObleBex.Service.Contract;
using S3Repository.Model;
using System;
using System.Linq;
using System.Web;
using Dalnolin.Log;
using static ObleBex.Global.ScreenKeys;

namespace ObleBex.Screens.CheckingUpdates {
    /// <summary>
    /// Chooses between the download-updates, launch and finish pages from the server's app version
    /// and the local install state.
    /// </summary>
    public class CheckingUpdatesVM : VMBase {
        //Services
        private readonly IApiDataService _apiDataService;
        private readonly IInstallationStatusService _installationStatus;
        /// <summary>
        /// Reports which S3 folders need updating for a group.
        /// </summary>
        private readonly IBucketStatusService _bucketStatus;

        /// <summary>
        /// If the VM is checking for updates. False if the check for updates is finished.
        /// </summary>
        private bool _isCheckingUpdates;
        public bool IsCheckingUpdates {
            get => _isCheckingUpdates;
            set {
                _isCheckingUpdates = value;
                RaisePropertyChanged(() => IsCheckingUpdates);
            }
        }

        public CheckingUpdatesVM(
            IFrameNavigationService frameNavigationService,
            IStateDataService stateDataService,
            IApiDataService apiDataService,
            IWindowsPlatformService windowsPlatformService,
            IBucketStatusService bucketStatus,
            IInstallationStatusService installationStatus,
            IProcessHandlingService processHandlingService) :
            base(frameNavigationService, stateDataService, windowsPlatformService, processHandlingService) {
            _isCheckingUpdates = true;
            _bucketStatus = bucketStatus;
            _apiDataService = apiDataService;
            _installationStatus = installationStatus;
        }

        /// <summary>
        /// Every failure is logged, shown and ends on the finish page; success goes to either
        /// download-updates or launch.
        /// </summary>
        public System.Windows.Input.ICommand ViewLoaded => new GalaSoft.MvvmLight.Command.RelayCommand(async () => {
            try {
                //Get app version
                var appInfo = await _apiDataService.GetAppVersion();
                // Null when the installed version is current and no S3 folder needs updating.
                var updatesInfo = CheckForUpdates(appInfo);

                //If we can found an update, we save the data and go to DownloadUpdatesPage. If not, we lauch the app

                if (updatesInfo != null) {
                    // State data is set before navigating because DownloadUpdatesVM reads it on
                    // load.
                    _stateDataService.SetStateData(updatesInfo);
                    _frameNavigationService.NavigateTo(DOWNLOADUPDATES_PAGE);
                }
                else {
                    LaunchApp();
                }
            }
            catch (HttpException ex) {
                Logger.Error("CheckingUpdatesVM Error", ex);
                // Messages containing "The difference" get the clock-sync help text instead of the
                // generic one.
                if (ex.Message.Contains("The difference")) {
                    _windowsPlatformService.ShowMessage("Error checking for updates. Please go to https://support.example/solution/sync-windows-clock to learn how to fix this", "Error");
                }
                else {
                    _windowsPlatformService.ShowMessage("Could not retrieve information from server.", "Server error");
                }
                _frameNavigationService.NavigateTo(FINISH_PAGE);
            }
            catch (Exception ex) {
                Logger.Error("CheckingUpdatesVM Error", ex);
                // Same message match as the HTTP case; any other error shows its own message here.
                if (ex.Message.Contains("The difference")) {
                    _windowsPlatformService.ShowMessage("Error checking for updates. Please go to https://support.example/solution/sync-windows-clock to learn how to fix this", "Error");
                }
                else {
                    _windowsPlatformService.ShowMessage(ex.Message, "Error checking for updates");
                }
                _frameNavigationService.NavigateTo(FINISH_PAGE);
            }
        });

        /// <summary>
        /// Check if there's an update and return the download data
        /// </summary>
        /// <param name="appInfo">App Info</param>
        /// <returns>Download data or null</returns>
        private DownloadUpdatesData CheckForUpdates((string url, int version, string group) appInfo) {
            //Check for app version and installed versio
            var isAppNotUpToDate = _installationStatus.IsOutdated(appInfo.version, appInfo.group);
            //Check for folders versions and distance with installed versions
            var outdatedFolders = _bucketStatus.GetS3FoldersWithUpdatesNeeded(appInfo.group);

            //If the app is up to date and there is no outdated folder, go to
            //LaunchApp()
            if (!isAppNotUpToDate && !outdatedFolders.Any())
                return null;

            //Set the data
            return new DownloadUpdatesData {
                Url = appInfo.url,
                Group = appInfo.group,
                Version = appInfo.version,
                IsAppOutdated = isAppNotUpToDate,
                OutdatedFolders = outdatedFolders
            };
        }

        private void LaunchApp() {
            var exePath = _installationStatus.AppExeFilePath();
            // Stored before navigating so it is in place when the launch page loads.
            _stateDataService.SetStateData(new LaunchData { AppExePath = exePath });
            _frameNavigationService.NavigateTo(LAUNCH_PAGE);
        }
    }
}
