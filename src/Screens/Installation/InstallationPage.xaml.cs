using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ObleBex.Screens.Installation
{
	/// <summary>
	/// Interaction logic for InstallationPage.xaml
	/// </summary>
	public partial class InstallationPage : Page
	{
		public InstallationPage()
		{
			// Loads the XAML-defined layout; no other logic lives here.
			InitializeComponent();
		}
	}
}
