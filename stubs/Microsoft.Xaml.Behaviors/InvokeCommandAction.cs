// Stand-in for Microsoft.Xaml.Behaviors.Wpf (not served): runs Command, which binds to the DataContext
// of the element that holds the trigger.
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors
{
    public class InvokeCommandAction : FrameworkElement
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        internal void Invoke()
        {
            if (Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }
    }
}
