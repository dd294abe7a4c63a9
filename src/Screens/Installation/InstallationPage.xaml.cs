using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Windows.Controls.Primitives;

namespace ObleBex.Screens.Installation
{
	/// <summary>
	/// Interaction logic for InstallationPage.xaml
	/// </summary>
	public partial class InstallationPage : Page
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public InstallationPage()
		{
			InitializeComponent();
		}
	}
}
