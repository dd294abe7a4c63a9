/*
 * Drives the uninstall screen through three phases: initial, in progress and done. The uninstall
 * command deletes the app root folder through the installer service, including configuration files
 * when DeleteConfigFiles is set. It then clears the app's registry values and waits two seconds
 * before reporting completion. Both State and DeleteConfigFiles raise change notification on every
 * set, so bound views follow each phase change and option toggle.
 */
using GalaSoft.MvvmLight.Command;
using ObleBex.Base;
using ObleBex.Service.Contract;
using System;
using System.Threading.Tasks;
using System.Windows.Input;


namespace ObleBex.Screens.Uninstall
{
    /// <summary>
    /// Phases the uninstall command moves through, in the order Initial, InProgress, Done.
    /// </summary>
    public enum UninstallState
    {
        Initial,
        InProgress,
        Done
    }

    public class UninstallVM : VMBase
    {
        private readonly IInstallationStatusService _installStatus;
        private readonly IAppRegistryService _appRegistryService;
        private readonly IInstallerService _installerService;

        private UninstallState _state;

        /// <summary>
        /// Whether uninstall also removes configuration files; starts as false until the view sets
        /// it.
        /// </summary>
        private bool _deleteConfigFiles;

        public UninstallVM(IFrameNavigationService frameNavigationService, IStateDataService stateDataService, IWindowsPlatformService windowsPlatformService, IAppRegistryService appRegistryService, IInstallationStatusService installStatus,
            IInstallerService installerService, IProcessHandlingService processHandlingService) : base(frameNavigationService, stateDataService, windowsPlatformService, processHandlingService)
        {
            _installStatus = installStatus;
            _installerService = installerService;
            _appRegistryService = appRegistryService;
            // Closing the window is allowed from the moment this screen is built.
            IsCloseEnabled = true;
        }

        public ICommand UninstallCommand => new RelayCommand(async () =>
        {
            // InProgress is set before any deletion, and Done only after the registry is cleared
            // and the delay ends.
            State = UninstallState.InProgress;

            string folderToBeDeleted = _installStatus.AppRootFolderLocation();
            // DeleteConfigFiles is read when the command runs, so later changes do not affect this
            // run.
            _installerService.Uninstall(folderToBeDeleted, DeleteConfigFiles);

            _appRegistryService.ClearAppRegistries();

            
            await Task.Delay(2000);
            State = UninstallState.Done;
        });

        public UninstallState State
        {
            get => _state;
            set
            {
                _state = value;
                RaisePropertyChanged(() => State);
            }
        }

        public bool DeleteConfigFiles
        {
            get => _deleteConfigFiles;
            set
            {
                _deleteConfigFiles = value;
                RaisePropertyChanged(() => DeleteConfigFiles);
            }
        }
    }
}
