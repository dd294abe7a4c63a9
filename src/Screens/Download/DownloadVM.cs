/*
 * Drives the first-time download screen. When the view loads, it reads the DownloadData left in
 * shared state and builds a DownloadUpdatesData request that marks the app as outdated and lists
 * the bucket folders for a first download. The download runs off the UI thread, and its progress
 * and completion callbacks are posted back to the dispatcher to update the bound percentage and
 * status text. On success the result is stored as InstallationData and the installation page
 * opens. On any failure a message is shown and the finish page opens.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Dalnolin.Log;
using ObleBex.Base;
using ObleBex.Global;
using ObleBex.Screens.DownloadUpdates;
using ObleBex.Screens.Installation;
using ObleBex.Service.Contract;
using System;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;

namespace ObleBex.Screens.Download
{
    public class DownloadVM : VMBase
    {
        private readonly IApiDataService _apiDataService;
        private readonly IInstallationStatusService _installationStatus;
        private readonly IBucketStatusService _bucketStatus;

        private int _downloadPercentage;
        private string _downloadingFilename;

        public DownloadVM(IFrameNavigationService frameNavigationService, IStateDataService stateDataService, IApiDataService apiDataService,
            IWindowsPlatformService windowsPlatformService, IProcessHandlingService processHandlingService, IBucketStatusService bucketStatus, IInstallationStatusService installationStatus)
            : base(frameNavigationService, stateDataService, windowsPlatformService, processHandlingService)
        {
            _apiDataService = apiDataService;
            _installationStatus = installationStatus;
            _bucketStatus = bucketStatus;
        }

        /// <summary>
        /// Each read of this property builds a new RelayCommand. The lambda is async, so awaiting
        /// Task.Run keeps the UI responsive while exceptions thrown inside the task still reach the
        /// catch blocks below.
        /// </summary>
        public ICommand ViewLoaded => new RelayCommand(async () =>
        {
            try
            {
                var data = _stateDataService.GetStateData();
                // If shared state holds anything other than DownloadData, the command does nothing
                // and no navigation happens.
                if (data is DownloadData downloadData)
                {
                    await Task.Run(() =>
                    {
                        // IsAppOutdated is forced to true, so AnyDownloadPending on this request
                        // is true even when the folder list is empty.
                        _apiDataService.Download(new DownloadUpdatesData
                        {
                            Url = downloadData.Url,
                            Group = downloadData.Group,
                            Version = downloadData.Version,
                            IsAppOutdated = true,
                            OutdatedFolders = _bucketStatus.GetAllS3FoldersForFirstDownload(),
                            AppInstallLocation = _installationStatus.GetInstallLocationRegValue()
                        }, OnDownloadInProgress, result =>
                        {
                            // The completion callback can arrive on the worker thread, so showing
                            // messages, changing state and navigating are all posted to the UI
                            // dispatcher.
                            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                if (result.Error != null)
                                {
                                    _windowsPlatformService.ShowMessage(result.Error.Message, "Download failed.");
                                    Logger.Error("There was an error downloading the app for the first time in DownloadVM", result.Error);
                                    _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
                                    return;
                                }
                                var installationData = new InstallationData
                                {
                                    DownloadResult = result,
                                    Version = downloadData.Version,
                                    Group = downloadData.Group
                                };
                                // State is set before navigating so the installation page finds
                                // the InstallationData carrying the result, version and group.
                                _stateDataService.SetStateData(installationData);
                                _frameNavigationService.NavigateTo(ScreenKeys.INSTALLATION_PAGE);
                            });
                        });
                    });
                }
            }
            catch (HttpException httpE) 
            {
                Logger.Error("DownloadVM error", httpE);
                // Only messages containing this phrase get the longer text with a help reference;
                // any other HTTP failure gets the short message. Both paths end on the finish
                // page.
                if (httpE.Message.Contains("The difference")) 
                {
                    _windowsPlatformService.ShowMessage("Error downloading files for Dalnolin. Please go to https://helpdesk.example/solution/sync-windows-clock to learn how to fix this", "Error");
                }
                else
                {
                    _windowsPlatformService.ShowMessage("Error downloading files for Dalnolin", "Error");
                }
                _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
            }
            catch (Exception ex)
            {
                // Any other exception is logged and shown to the user with its own message text.
                Logger.Error("DownloadVM Error", ex);
                _windowsPlatformService.ShowMessage(ex.Message, "Error downloading updates");
                _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
            }
        });

        /// <summary>
        /// Progress callback. Every report is queued on the UI dispatcher, but only even values
        /// update the bindings, so a report of 37 is dropped and 38 is shown.
        /// </summary>
        private void OnDownloadInProgress(int progress, string filename) 
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                //Bandage to reduce UI overload during download.
                if (progress % 2 == 0)
                {
                    DownloadPercentage = progress;
                    // A null filename still updates the percentage above but leaves the previous
                    // status text in place.
                    if (filename == null)
                    {
                        return;
                    }
                    // The checks run in order, so a path containing both folder names gets the
                    // skins text.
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
            });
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
