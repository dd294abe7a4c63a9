using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace ObleBex.Screens.Launch
{
	/// <summary>
	/// Interaction logic for LaunchPage.xaml
	/// </summary>
	public partial class LaunchPage : Page
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LaunchPage()
		{
			InitializeComponent();
		}
	}
}
