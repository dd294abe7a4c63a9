/*
 * WPF page code-behind whose constructor only loads the page's XAML-defined content.
 */
using ObleBex.Global;
using System.Windows.Controls;

namespace ObleBex.Screens.Verification
{
    public partial class VerificationPage : Page
    {
        public VerificationPage()
        {
            InitializeComponent();
        }
    }
}
