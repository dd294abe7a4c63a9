/*
 * Drives the installation screen. ViewLoaded reads InstallationData from the shared state service
 * and starts the installer with two callbacks: progress values go through UpdateProgress onto the
 * UI thread and into InstallationPercentage, and the finish callback decides what comes next. A
 * reported error shows a message and goes to the finish page. On success the installed version and
 * group may be recorded, then after a one second pause GetReadyForLaunching swaps the state data
 * for LaunchData, prepares registry entries, launcher and shortcuts, and opens the launch page.
 * Each failure path shown ends on the finish page.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Dalnolin.Log;
using ObleBex.Base;
using ObleBex.Global;
using ObleBex.Screens.InstallUpdates;
using ObleBex.Screens.Launch;
using ObleBex.Service.Contract;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Input;

namespace ObleBex.Screens.Installation
{
    public class InstallationVM : VMBase
    {
        readonly IInstallerService _installerService;
        readonly IDesktopShortcutService _shortcutService;
        readonly IInstallationStatusService _installStatus;
        readonly IAppRegistryService _appRegistryService;
        readonly ILauncherMigrationService _migrationService;
        /// <summary>
        /// Backing field for InstallationPercentage; it is written only through the property
        /// setter, which UpdateProgress calls.
        /// </summary>
        int _installationPercentage;

        /// <summary>
        /// The first four services are passed to VMBase, which provides _stateDataService,
        /// _windowsPlatformService and _frameNavigationService used below; the other five are kept
        /// in fields here.
        /// </summary>
        public InstallationVM(IFrameNavigationService frameNavigationService, IStateDataService stateDataService, IWindowsPlatformService windowsPlatformService, IInstallerService installerService, IAppRegistryService appRegistryService, IDesktopShortcutService shortcutService, IInstallationStatusService installStatus, IProcessHandlingService processHandlingService, ILauncherMigrationService migrationService) : base(frameNavigationService, stateDataService, windowsPlatformService, processHandlingService)
        {
            _installerService = installerService;
            _shortcutService = shortcutService;
            _installStatus = installStatus;
            _appRegistryService = appRegistryService;
            _migrationService = migrationService;
        }

        /// <summary>
        /// Each read builds a new RelayCommand; running it starts the whole install flow described
        /// above.
        /// </summary>
        public ICommand ViewLoaded
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        // The as cast yields null when the state data is not InstallationData; the
                        // dereference on the next line then throws, and the general catch below
                        // shows the message and moves to the finish page.
                        var installationData = _stateDataService.GetStateData() as InstallationData;

                        // Install is given the InstallInfo list, a callback taking an int
                        // percentage and an async callback taking a result whose Error is null on
                        // success.
                        _installerService.Install(installationData.DownloadResult.InstallInfo, (percentage) => {
                            //install callback
                            UpdateProgress(percentage);
                        }, async (result) => {
                            //on finish
                            //an error happened during install
                            if (result.Error != null)
                            {
                                //We need to show a specific message about locked files in our local computer.
                                if (result.Error.GetType() == typeof(AccessViolationException))
                                {
                                    // Types are compared exactly with GetType, so a subclass of
                                    // these four exception types does not match and falls to the
                                    // last branch. These four branches show the same advice and
                                    // differ only in the exception name prefix.
                                    _windowsPlatformService.ShowMessage("(AccessViolationException) A file that needs to be updated is being blocked by one of your Poker Sites. Please close the poker site and reopen Dalnolin so the file is updated correctly.", "Installation failed");
                                    _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
                                    return;
                                }
                                else if(result.Error.GetType() == typeof(UnauthorizedAccessException))
                                {
                                    _windowsPlatformService.ShowMessage("(UnauthorizedAccessException) A file that needs to be updated is being blocked by one of your Poker Sites. Please close the poker site and reopen Dalnolin so the file is updated correctly.", "Installation failed");
                                    _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
                                    return;
                                }
                                else if(result.Error.GetType() == typeof(System.IO.FileNotFoundException))
                                {
                                    _windowsPlatformService.ShowMessage("(FileNotFoundException) A file that needs to be updated is being blocked by one of your Poker Sites. Please close the poker site and reopen Dalnolin so the file is updated correctly.", "Installation failed");
                                    _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
                                    return;
                                }
                                else if(result.Error.GetType() == typeof(System.Security.SecurityException))
                                {
                                    _windowsPlatformService.ShowMessage("(SecurityException) A file that needs to be updated is being blocked by one of your Poker Sites. Please close the poker site and reopen Dalnolin so the file is updated correctly.", "Installation failed");
                                    _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
                                    return;
                                } else if(result.Error != null)
                                {
                                    // Any other error shows its own Message text unchanged.
                                    _windowsPlatformService.ShowMessage(result.Error.Message, "Installation failed");
                                    _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
                                    return;
                                }
                                                              
                            }                           
                            //if software update succeeded, we update the registry of installed version.
                            if (installationData.DownloadResult.InstallInfo.Any(d => d.IsSoftwareVersion))
                            {
                                // Reached only when Error is null, since every error branch
                                // returns. It also requires at least one InstallInfo entry with
                                // IsSoftwareVersion, so an install with no such entry leaves the
                                // stored version and group as they were.
                                UpdateVersionAndGroup(installationData);
                            }
                           
                            //finally wait one second before moving forward with launching, for a better visual experience
                            await Task.Delay(1000);
                            // Runs after the one second delay, inside the finish callback rather
                            // than the surrounding try, so its own catch handles its failures.
                            GetReadyForLaunching();
                            
                        });
                    }
                    catch (HttpException ex)
                    {
                        Logger.Error("installationVM Error", ex);
                        // A message containing this text gets a dedicated help message; any other
                        // HttpException shows its raw message.
                        if (ex.Message.Contains("The difference"))
                        {
                            _windowsPlatformService.ShowMessage("Error installing. Please go to https://support.example/solution/sync-windows-clock to learn how to fix this", "Error");
                        }
                        else
                        {
                            _windowsPlatformService.ShowMessage(ex.Message, "Error installing");
                        }
                        // Both catch blocks log the exception and end on the finish page.
                        _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("installationVM Error", ex);
                        _windowsPlatformService.ShowMessage(ex.Message, "Error installing");
                        _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
                    }

                });

            }
        }

        void GetReadyForLaunching()
        {
            try
            {
                // The exe path is read before the state data is replaced, because the LaunchData
                // built next carries it.
                string appPath = _installStatus.AppExeFilePath();

                //before launching, setting state data with the path of exe to launch
                _stateDataService.SetStateData(new LaunchData
                {
                    AppExePath = appPath
                });

                //if uninstaller registry doesnt exist, we create it
                if(!RegistryKeys.ExistsAndHasValue(_appRegistryService.GetUninstallRegValue()))
                    _appRegistryService.AddUninstallRegistry(_installStatus.AppLauncherLocation());

                // Here the launcher location is read unconditionally. Above, it is read only when
                // the uninstall entry is missing or has no value, so an existing entry is not
                // rewritten.
                string appLocation = _installStatus.AppLauncherLocation();

                // Launcher setup, shortcut creation and icon migration run in this order. An
                // exception in any one of them skips the rest and the navigation.
                _installerService.SetupLauncher(appLocation);

                _shortcutService.CreateLauncherShortcuts();

                _migrationService.MigrateLauncherIcon();

                // Navigation comes last so the launch page finds the LaunchData set at the top of
                // this method.
                _frameNavigationService.NavigateTo(ScreenKeys.LAUNCH_PAGE);
            }
            catch(Exception ex)
            {
                // No step done before the failure is undone. Unlike the catches in ViewLoaded,
                // this one shows the message without logging it.
                _windowsPlatformService.ShowMessage(ex.Message, "App launch failed");
                _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
            }
        }

        void UpdateVersionAndGroup(InstallationData installationData)
        {
            // Version and Group come from the InstallationData read at the start of ViewLoaded and
            // are stored under the two installed-version registry keys.
            _appRegistryService.AddLocalRegistry(RegistryKeys.INSTALLED_VERSION_NUMBER, installationData.Version);
            _appRegistryService.AddLocalRegistry(RegistryKeys.INSTALLED_VERSION_GROUP, installationData.Group);
        }

        public int InstallationPercentage {
            get {
                return _installationPercentage;
            }
            set {
                _installationPercentage = value;
                // The change notification is raised on every set, even when the value is
                // unchanged.
                RaisePropertyChanged(() => InstallationPercentage);
            }
        }

        void UpdateProgress(int percentage)
        {
            //when dispatching action is thrown with no redraw. 
            //We will reduce this by half to make things faster.
            DispatcherHelper.CheckBeginInvokeOnUI(() => {
                // Only even values reach the bound property, halving the UI updates; for example
                // 37 is dropped and 38 is shown, and a final value of 99 would leave the display
                // at 98.
                if ((percentage % 2) == 0)
                {
                    InstallationPercentage = percentage;
                }
            });
        }

    }
}
