// Stand-in for MvvmLight's RelayCommand (MvvmLightLibs is not served): hands on to CommunityToolkit.Mvvm's RelayCommand.
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    /// <summary>
    /// Unlike MvvmLight's RelayCommand, this stub has no RaiseCanExecuteChanged, so nothing outside
    /// it can raise CanExecuteChanged.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly CommunityToolkit.Mvvm.Input.RelayCommand _command;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _command = canExecute == null
                ? new CommunityToolkit.Mvvm.Input.RelayCommand(execute)
                : new CommunityToolkit.Mvvm.Input.RelayCommand(execute, canExecute);
        }

        public event EventHandler CanExecuteChanged
        {
            add => _command.CanExecuteChanged += value;
            remove => _command.CanExecuteChanged -= value;
        }

        public bool CanExecute(object parameter) => _command.CanExecute(parameter);

        public void Execute(object parameter) => _command.Execute(parameter);
    }
}
