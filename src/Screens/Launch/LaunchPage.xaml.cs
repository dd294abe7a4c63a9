using System.Windows;
using System.Windows.Controls;

namespace ObleBex.Screens.Launch
{
	/// <summary>
	/// Interaction logic for LaunchPage.xaml
	/// </summary>
	public partial class LaunchPage : Page
	{
		/// <summary>
		/// Only initializes the XAML-defined components; adds no behaviour.
		/// </summary>
		public LaunchPage()
		{
			InitializeComponent();
		}
	}
}
