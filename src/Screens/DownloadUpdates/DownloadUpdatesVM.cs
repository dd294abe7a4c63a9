/*
 * Drives the update-download screen. On load it reads the DownloadUpdatesData left in shared state
 * and either downloads what is pending or, when nothing is, passes the installed executable path
 * to the launch page. Downloads run on a background task, and progress and completion are posted
 * back to the UI dispatcher to update the bound percentage and status text. A successful result is
 * stored as InstallationData before the installation page opens. Errors show a message and open
 * the finish page.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Dalnolin.Log;
using ObleBex.Base;
using ObleBex.Global;
using ObleBex.Screens.Installation;
using ObleBex.Screens.InstallUpdates;
using ObleBex.Screens.Launch;
using ObleBex.Service.Contract;
using S3Repository.Model;
using System;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;

namespace ObleBex.Screens.DownloadUpdates
{
    public class DownloadUpdatesVM :VMBase
    {
        private readonly IApiDataService _apiDataService;
        private readonly IInstallationStatusService _installationStatus;

        private int _downloadPercentage;
        private string _downloadingFilename;

        public DownloadUpdatesVM(IFrameNavigationService frameNavigationService, IStateDataService stateDataService, IApiDataService apiDataService,
            IWindowsPlatformService windowsPlatformService, IInstallationStatusService installationStatus, IProcessHandlingService processHandlingService)
            : base(frameNavigationService, stateDataService, windowsPlatformService, processHandlingService)
        {
            _apiDataService = apiDataService;
            _installationStatus = installationStatus;
        }

        public ICommand ViewLoaded => new RelayCommand(() =>
        {
            // Nothing happens unless shared state holds DownloadUpdatesData.
            if (_stateDataService.GetStateData() is DownloadUpdatesData downloadData)
            {
                try
                {
                    // AnyDownloadPending is IsAppOutdated or a non-empty OutdatedFolders list. For
                    // example, an up-to-date app with zero outdated folders goes straight to
                    // LaunchApp.
                    if (downloadData.AnyDownloadPending)
                    {
                        DownloadUpdates(downloadData);
                    }
                    else 
                    {
                        LaunchApp();
                    }
                }
                catch (HttpException httpE)
                {
                    Logger.Error("DownloadUpdatesVM error", httpE);
                    // Only messages containing this phrase get the longer text with a help
                    // reference; other HTTP failures get the plain message. Both paths end on the
                    // finish page.
                    if (httpE.Message.Contains("The difference"))
                    {
                        _windowsPlatformService.ShowMessage("Error downloading the files for Dalnolin. Please go to https://helpdesk.example/solution/sync-windows-clock to learn how to fix this", "Error");
                    }
                    else
                    {
                        _windowsPlatformService.ShowMessage("Error downloading the files for Dalnolin", "Error");
                    }
                    _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
                }
                catch (Exception ex)
                {
                    // Any other exception is logged, and the user sees a fixed message rather than
                    // the exception text.
                    Logger.Error("DownloadUpdatesVM error", ex);
                    _windowsPlatformService.ShowMessage("Error downloading the files for Dalnolin", "Error");
                    _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
                }
            }
        });

        /// <summary>
        /// Writes the registry install location into the caller's own data object before starting,
        /// so the object passed to Download carries it.
        /// </summary>
        private void DownloadUpdates(DownloadUpdatesData downloadData)
        {
            downloadData.AppInstallLocation = _installationStatus.GetInstallLocationRegValue();
            // Task.Run is not awaited, so DownloadUpdates returns and ViewLoaded finishes while
            // the download is still running. Download failures reach the user through result.Error
            // in the completion callback.
            Task.Run(() => 
            {
                _apiDataService.Download(downloadData, (progress, filename) =>
                {
                    // Every progress report is posted to the dispatcher, but only even percentages
                    // update the bindings; for example, 51 is skipped and 52 is shown.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        //Bandage to reduce UI overload during download.
                        if (progress % 2 == 0)
                        {
                            DownloadPercentage = progress;
                            // A null filename still updates the percentage but leaves the previous
                            // status text unchanged.
                            if (filename != null)
                            {
                                // Checked in order: skins first, then plugins, otherwise the
                                // generic text.
                                if (filename.Contains(Paths.SkinsFolder))
                                {
                                    DownloadingFilename = "Getting some magic...This may take some minutes";
                                }
                                else if (filename.Contains(Paths.PluginsFolder))
                                {
                                    DownloadingFilename = "Polishing the dealer's button...This may take some minutes";
                                }
                                else
                                {
                                    DownloadingFilename = "Shuffling Cards... This may take some minutes";
                                }
                            }
                        }
                    });
                }, result => 
                {
                    // Completion is moved to the UI thread before it touches state, messages or
                    // navigation.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        if (result.Error != null)
                        {
                            _windowsPlatformService.ShowMessage(result.Error.Message, "Download failed.");
                            Logger.Error("There was an error in the download app process in the DownloadUpdatesVM", result.Error);
                            _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
                            return;
                        } 
                        // Version and group are taken from the original request, not from the
                        // download result.
                        var installationData = new InstallationData 
                        {
                            DownloadResult = result,
                            Version = downloadData.Version,
                            Group = downloadData.Group
                        };

                        // State is set before navigating so the installation page can read the
                        // InstallationData.
                        _stateDataService.SetStateData(installationData);
                        _frameNavigationService.NavigateTo(ScreenKeys.INSTALLATION_PAGE);
                    });
                });
            });
        }

        /// <summary>
        /// Navigates to the Launch Page to launch the software
        /// </summary>
        private void LaunchApp() 
        {
            // The executable path from the installation status service goes into shared state
            // before navigation, so the launch page can read it.
            var appPath = _installationStatus.AppExeFilePath();
            _stateDataService.SetStateData(new LaunchData
            {
                AppExePath = appPath
            });
            _frameNavigationService.NavigateTo(ScreenKeys.LAUNCH_PAGE);
        }

        public int DownloadPercentage
        {
            get => _downloadPercentage;
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                _downloadPercentage = value;
                RaisePropertyChanged(() => DownloadPercentage);
            }
        }

        public string DownloadingFilename
        {
            get => _downloadingFilename;
            set
            {
                _downloadingFilename = value;
                RaisePropertyChanged(() => DownloadingFilename);
            }
        }
    }
}
