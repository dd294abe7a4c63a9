using System.Windows.Controls;

namespace ObleBex.Screens.DownloadUpdates
{
    /// <summary>
    /// Interaction logic for DownloadUpdatesPage.xaml
    /// </summary>
    public partial class DownloadUpdatesPage : Page
    {
        public DownloadUpdatesPage()
        {
            // Loads the controls declared in the XAML, which cannot be used before this call.
            InitializeComponent();
        }
    }
}
