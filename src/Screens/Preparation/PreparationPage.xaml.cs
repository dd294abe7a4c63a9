/*
 * Code-behind for the preparation screen; it only loads the screen's XAML layout.
 */
using System.Windows.Controls;

namespace ObleBex.Screens.Preparation
{
    public partial class PreparationPage : Page
    {
        public PreparationPage()
        {
            InitializeComponent();
        }
    }
}
