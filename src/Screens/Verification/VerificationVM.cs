/*
 * Runs the startup checks on the verification screen and routes the user to the next screen. After
 * a two-second pause it stops at the finish page on any Windows version but Win10. It then adds
 * firewall rules and pings the new server; if that fails it checks TLS settings and falls back to
 * the old server, ending at the finish page when neither answers. Next it tries to sync the clock
 * over SNTP, ignoring failures. Finally it goes to path input when no install location is
 * registered, to the update check for an earlier install, or to the download page with version
 * data fetched from the API.
 */
using GalaSoft.MvvmLight.Command;
using Dalnolin.Log;
using ObleBex.Base;
using ObleBex.Global;
using ObleBex.Http;
using ObleBex.Screens.Download;
using ObleBex.Service;
using ObleBex.Service.Contract;
using S3Repository.Configuration;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Input;

namespace ObleBex.Screens.Verification
{
    public class VerificationVM : VMBase
    {
        private readonly IApiDataService _apiDataService;
        private readonly ILauncherMigrationService _migrationService;
        private readonly IInstallationStatusService _installationStatus;

        /// <summary>
        /// Status line for the user; starts with the checking message set in the constructor and
        /// changes when clock sync begins.
        /// </summary>
        private string _verificationText;

        public VerificationVM(IFrameNavigationService frameNavigationService, IStateDataService stateDataService, IWindowsPlatformService windowsPlatformService, IApiDataService apiDataService, ILauncherMigrationService migrationService, IInstallationStatusService installationStatus, IProcessHandlingService processHandlingService) : base(frameNavigationService, stateDataService, windowsPlatformService, processHandlingService)
        {
            _apiDataService = apiDataService;
            _migrationService = migrationService;
            _installationStatus = installationStatus;
            VerificationText = "Checking if everything is good to go..";
        }

        public string VerificationText
        {
            get => _verificationText;
            set
            {
                _verificationText = value;
                RaisePropertyChanged(() => VerificationText);
            }
        }

        public ICommand ViewLoaded => new RelayCommand(async () =>
        {
            await Task.Delay(2000);

            try {
                //Check that user's windows is compatible. If it's not, we cannot send pings!
                if (_windowsPlatformService.GetWindowsVersion() != WindowsVersion.Win10) {
                    _windowsPlatformService.ShowCustomMessage("Old Windows", "Unfortuantely Microsoft stopped giving updates for telemetry and security on Windows older than Windows 10, so we can no longer support them as they cannot interact with our servers. Please update to Windows 10 or 11!", ObleBex.Models.EmojiType.Oops, true, 420d, 326d);
                    _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
                    return;
                }

                // Try to ping new URI first, so we only ping the old one if this call fails
                Logger.Information("Using new launcher! Pinging new uri..");
                // Firewall rules are added before any ping, so both server attempts run with them
                // in place.
                _windowsPlatformService.AddFirewallRules();
                if (await _apiDataService.PingNewServer()) {
                    // Switches the shared server URI to the new server; the TLS checks and
                    // old-server ping below are skipped in this case.
                    Uris.SetServerURI();
                    Logger.Information("Gonna use new server URI as it replied in ping with ok!");
                } else {
                    // SetTLS returning true shows a restart prompt; GetTLS is checked separately
                    // afterwards, so both messages can appear in one run.
                    if (_windowsPlatformService.SetTLS()) {
                        _windowsPlatformService.ShowCustomMessage("Restart PC", "You had an important setting in Windows off, please restart the PC now for it to take effect before trying to use Dalnolin", ObleBex.Models.EmojiType.Oops, true, 600d, 400d);
                    }
                    if (!_windowsPlatformService.GetTLS()) {
                        _windowsPlatformService.ShowCustomMessage("Enable TLS 1.2", "You need to enable a setting in windows, press the Windows key and type Internet options, then go to the advanced tab, scroll down until you find 'Use TLS 1.2' and turn it on, then restart the PC", ObleBex.Models.EmojiType.Oops, true, 600d, 400d);
                    }

                    // GUEST_MODE holds whether the old server answered: true continues with the
                    // old server, false shows the connection message and stops.
                    Uris.GUEST_MODE = await _apiDataService.PingOldServer();

                    if (!Uris.GUEST_MODE) {
                        _windowsPlatformService.ShowCustomMessage("Could not connect", "It seems that you are unable to connect right now, if our servers our down, we will post in 🆕🆕-news-🆕🆕 channel on <a href=\"https://community.example/discord/\">our Discord</a> and if that's not the case, please follow <a href=\"https://community.example/en/solution/cant-open-app\">this connectivity issues guide</a> to try to solve the issue, if you follow the guide and it doesn't work please get help", ObleBex.Models.EmojiType.Oops, true, 600d, 400d);
                        _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
                        return;
                    }
                }
            } catch (Exception ex) {
                // Exceptions from the version check, firewall step, TLS calls or either ping end
                // the flow at the finish page, just like an unreachable server.
                _windowsPlatformService.ShowCustomMessage("Could not connect", "It seems that you are unable to connect right now, if our servers our down, we will post in 🆕🆕-news-🆕🆕 channel on <a href=\"https://community.example/discord/\">our Discord</a> and if that's not the case, please follow <a href=\"https://community.example/en/solution/cant-open-app\">this connectivity issues guide</a> to try to solve the issue, if you follow the guide and it doesn't work please get help", ObleBex.Models.EmojiType.Oops, true, 600d, 400d);
                Logger.Error("ERror on pinging servers", ex);
                _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
                return;
            }
            
            try {
                // From here on, failures no longer depend on server reachability; the status text
                // changes before the clock sync starts.
                VerificationText = "Connecting the plug..";
                await new SNTPClient("time.windows.com", "0.pool.ntp.org").Connect(true);

            } catch (Exception ex) {
                // Clock sync errors are only logged and never block the registry and version steps
                // below.
                Logger.Error("Error trying to sync clock with time servers", ex);
            }

            try {
                // A missing or empty install location registry value means no install folder is
                // recorded yet, so the user picks one first.
                if(!RegistryKeys.ExistsAndHasValue(_installationStatus.GetInstallLocationRegValue())) {
                    _frameNavigationService.NavigateTo(ScreenKeys.PATHINPUT_PAGE);
                }
                else {
                    if (_installationStatus.HasAppEverBeenInstalled()) {
                        // For an earlier install, the launcher migration step runs before moving
                        // on to the update check.
                        _migrationService.AddMissingResourcesFromLauncher();
                        _frameNavigationService.NavigateTo(ScreenKeys.CHECKINGUPDATES_PAGE);
                    } else {
                        (string URI, int Version, string Group) appVersionInfo = await _apiDataService.GetAppVersion();

                        // A null or empty URI means there is nothing to download, so the flow
                        // stops at the finish page.
                        if (string.IsNullOrEmpty(appVersionInfo.URI)) {
                            _windowsPlatformService.ShowMessage("Error getting the user app version info to download updates, please contact support. This is probably due to a firewall issue", "Error");
                            _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
                            return;
                        }

                        _stateDataService.SetStateData(new DownloadData() { Url = appVersionInfo.URI, Version = appVersionInfo.Version, Group = appVersionInfo.Group });
                        _frameNavigationService.NavigateTo(ScreenKeys.DOWNLOAD_PAGE);
                    }
                    
                }
            }
            catch (HttpException ex) {
                Logger.Error("VeryficationVM error", ex);
                // An HttpException whose message contains "The difference" gets the clock-sync
                // advice; other HTTP errors get the generic version message.
                if (ex.Message.Contains("The difference")) {
                    _windowsPlatformService.ShowMessage("Error verifying version. Please go to https://community.example/solution/sync-windows-clock to learn how to fix this", "Error");
                } else {
                    _windowsPlatformService.ShowMessage("Error verifying the app version with the Dalnolin servers", "Error");
                }
                _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
            }
            catch (Exception ex) {
                // Any other exception shows its message and stack trace to the user before the
                // flow ends at the finish page.
                _windowsPlatformService.ShowMessage("Error verifying Dalnolin version\nError Message: " + ex.Message + "\n" + ex.StackTrace, "Error");
                Logger.Error("VeryficationVM error", ex);
                _frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
            }
        });
    }
}
