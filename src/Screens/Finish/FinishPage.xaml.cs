using System.Windows.Controls;

namespace ObleBex.Screens.Finish
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public partial class FinishPage : Page
    {
        /// <summary>
        /// Only loads its markup; no data context is assigned in this constructor.
        /// </summary>
        public FinishPage()
        {
            InitializeComponent();
        }
    }
}
