/*
 * Code-behind for a page whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ObleBex.Screens.CheckingUpdates {
    public partial class CheckingUpdatesPage : Page {
        public CheckingUpdatesPage() =>
            InitializeComponent();
    }
}
