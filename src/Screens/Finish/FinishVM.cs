/*
 * View model for the closing screen: it passes its four services straight to VMBase and exposes a
 * single command whose only action is the inherited OnClose.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ObleBex.Base;
using ObleBex.Service.Contract;
using System.Windows.Input;

namespace ObleBex.Screens.Finish
{
    public class FinishVM : VMBase
    {
        public FinishVM(IFrameNavigationService frameNavigationService, IStateDataService stateDataService, IWindowsPlatformService windowsPlatformService, IProcessHandlingService processHandlingService)
            : base(frameNavigationService, stateDataService, windowsPlatformService, processHandlingService)
        {

        }        

        public ICommand FinishCommand
        {
            get
            {
                // Each read of FinishCommand builds a new RelayCommand, so bindings get a fresh
                // instance every time.
                return new RelayCommand(() =>
                {
                    OnClose();
                });
            }
        }

    }
}
