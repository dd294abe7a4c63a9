/*
 * Abstract base that each screen's view-model derives from. Its constructor stores the four
 * services the subclass passes in. IsCloseEnabled and CloseCommand work as a pair: the command's
 * can-execute check reads the flag, and running the command ends the app through the process
 * handling service.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ObleBex.Service.Contract;
using System.Windows.Input;

namespace ObleBex.Base
{
    /// <summary>
    ///     Base of the screens' view-models, with the services every screen uses
    /// </summary>
    public abstract class VMBase : ViewModelBase
    {
        protected readonly IFrameNavigationService _frameNavigationService;
        protected readonly IStateDataService _stateDataService;
        protected readonly IWindowsPlatformService _windowsPlatformService;
        protected readonly IProcessHandlingService _processHandlingService;

        private bool _isCloseEnabled;

        /// <summary>
        /// The services are stored exactly as given, with no null check, so a null service only
        /// fails when a member first uses it, for example OnClose with a null process service.
        /// </summary>
        protected VMBase(IFrameNavigationService frameNavigationService, IStateDataService stateDataService, IWindowsPlatformService windowsPlatformService, IProcessHandlingService processHandlingService)
        {
            _frameNavigationService = frameNavigationService;
            _stateDataService = stateDataService;
            _windowsPlatformService = windowsPlatformService;
            _processHandlingService = processHandlingService;
        }

        /// <summary>
        ///     If the user may close the app from this screen
        /// </summary>
        public bool IsCloseEnabled
        {
            get => _isCloseEnabled;
            set
            {
                _isCloseEnabled = value;
                // The change is announced on every set, even when the value is the same, and the
                // property name is read from the expression.
                RaisePropertyChanged(() => IsCloseEnabled);
            }
        }

        /// <summary>
        /// A new command is built each time this is read, and its can-execute check reads
        /// IsCloseEnabled when asked, so while the flag is false OnClose does not run.
        /// </summary>
        public ICommand CloseCommand => new RelayCommand(OnClose, () => IsCloseEnabled);

        protected void OnClose()
        {
            _processHandlingService.ExitApp();
        }
    }
}
