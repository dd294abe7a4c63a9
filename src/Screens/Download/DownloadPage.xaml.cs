using ObleBex.Service.Contract;
using System.Windows.Controls;

namespace ObleBex.Screens.Download
{
    /// <summary>
    /// Interaction logic for DownloadPage.xaml
    /// </summary>
    public partial class DownloadPage : Page
    {
        public DownloadPage()
        {
            // Loads this page's markup; named elements from it are null until this runs.
            InitializeComponent();
        }
    }
}
