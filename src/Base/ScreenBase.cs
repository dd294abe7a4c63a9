using System.Windows;

namespace ObleBex.Base
{
    /// <summary>
    ///     The window that holds the screens
    /// </summary>
    public class ScreenBase : Window
    {
    }
}
