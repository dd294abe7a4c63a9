/*
 * Code-behind for the install-path input page. The constructor only builds the components declared
 * in the XAML markup, so the page holds no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using ObleBex.Base;
using ObleBex.Service.Contract;
using System.Windows.Controls.Primitives;
using System.ComponentModel.Design;
using GalaSoft.MvvmLight;
using ObleBex.Global;
using ObleBex.Screens.Preparation;
using GalaSoft.MvvmLight.Command;

namespace ObleBex.Screens.PathInput
{
	/// <summary>
	/// Interaction logic for PathInputPage.xaml
	/// </summary>
	public partial class PathInputPage : Page
	{
		public PathInputPage()
		{
			InitializeComponent();
		}
	}
}
