/*
 * Prepares an installation when its screen loads. It reads the install path from shared state
 * data, creates that folder, records the folder and the app's local data folder as registry
 * values, then moves on to verification. The command acts only when the state data is a
 * PreparationData; any other value, including null, leaves the screen where it is. Any exception
 * during folder creation, local data lookup or registry writing is logged and sends the user back
 * to path input with an error message.
 */
using GalaSoft.MvvmLight.Command;
using Dalnolin.Log;
using ObleBex.Base;
using ObleBex.Global;
using ObleBex.Screens.Download;
using ObleBex.Service.Contract;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ObleBex.Screens.Preparation
{
    public class PreparationVM : VMBase
    {
        private readonly IAppRegistryService _appRegistryService;
        private readonly IInstallationStatusService _installStatus;

        public PreparationVM(IFrameNavigationService frameNavigationService, IStateDataService stateDataService, IWindowsPlatformService windowsPlatformService, IAppRegistryService appRegistryService, IProcessHandlingService processHandlingService, IInstallationStatusService installStatus) : base(frameNavigationService, stateDataService, windowsPlatformService, processHandlingService)
        {
            _appRegistryService = appRegistryService;
            _installStatus = installStatus;
        }

        /// <summary>
        /// Every step below runs inside the pattern match, so no navigation happens unless state
        /// data was a PreparationData.
        /// </summary>
        public ICommand ViewLoaded => new RelayCommand(async () =>
        {
            object stateData = _stateDataService.GetStateData();

            if (stateData is PreparationData preparationData) {
                await Task.Delay(2000);

                try {
                    string installationPath = preparationData.InstallLocation;

                    _windowsPlatformService.CreateDirectory(installationPath);
                    string localDataPath = _installStatus.AppPreferredLocalDataFolderLocation();

                    // Registry values are written only after the directory call returns, so a
                    // failed folder creation leaves no values from this step.
                    CreateRegistries(installationPath, localDataPath);
                    
                    _frameNavigationService.NavigateTo(ScreenKeys.VERIFICATION_PAGE);
                }
                catch (Exception ex) {
                    // Only the exception message is logged; the user is sent back to path input to
                    // pick another folder.
                    Logger.Error(ex.Message);
                    _windowsPlatformService.ShowMessage("Could not create directory. Try choosing a different location.", "Failed");
                    _frameNavigationService.NavigateTo(ScreenKeys.PATHINPUT_PAGE);
                }

            }
        });

        /// <summary>
        /// Writes the install path, then the local data path, as two separate local registry
        /// values.
        /// </summary>
        private void CreateRegistries(string installationPath, string localDataPath)
        {
            _appRegistryService.AddLocalRegistry(RegistryKeys.INSTALLATION_FILE_PATH, installationPath);
            _appRegistryService.AddLocalRegistry(RegistryKeys.APP_LOCALDATA_PATH, localDataPath);

            // do not add appversion registry till installation is complete. 
        }
    }
}
