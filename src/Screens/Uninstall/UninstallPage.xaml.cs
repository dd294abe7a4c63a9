/*
 * Code-behind for the uninstall screen; it only loads the screen's XAML layout.
 */
using ObleBex.Base;
using System.Windows.Controls;

namespace ObleBex.Screens.Uninstall
{
    public partial class UninstallPage : Page
    {
        public UninstallPage()
        {
            InitializeComponent();
        }
    }
}
