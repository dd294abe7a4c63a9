/*
 * View model for the main window that picks the first screen. When the view loads it reads the
 * command-line arguments and sends the shared frame service to the uninstall page if the uninstall
 * parameter is present, or otherwise to the verification page.
 */
namespace ObleBex.ViewModel
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using ObleBex.Global;
    using ObleBex.Service.Contract;
    using System.Linq;
    using System.Windows.Input;

    public class MainVM : ViewModelBase
    {
        #region Private Members

        private readonly IFrameNavigationService _frameNavigationService;
        private readonly IWindowsPlatformService _windowsPlatformService;

        #endregion

        #region Constructor

        public MainVM(IFrameNavigationService frameNavigationService, IWindowsPlatformService windowsPlatformService)
        {
            _frameNavigationService = frameNavigationService;
            _windowsPlatformService = windowsPlatformService;
        }

        #endregion

        #region Public Properties

        public ICommand ViewLoaded
        {
            get
            {
                // A new RelayCommand is built on every read of this property.
                return new RelayCommand(() =>
                {
                    string[] args = _windowsPlatformService.GetCommandLineArguments();

                    // Contains on a string array compares whole arguments with case-sensitive
                    // equality, so the parameter must be an exact, separate argument.
                    if (args.Contains(RegistryKeys.UNINSTALL_PARAM))
                    {
                        _frameNavigationService.NavigateTo(ScreenKeys.UNINSTALL_PAGE);
                    }
                    else
                    {
                        _frameNavigationService.NavigateTo(ScreenKeys.VERIFICATION_PAGE);
                    }
                });
            }
        }

        #endregion
    }
}
