/*
 * View model for choosing an install folder. The path starts at the Program Files folder and can
 * be replaced through a folder browser. On install, it is stored as PreparationData in the shared
 * state before the preparation page is opened.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Windows.Input;
using ObleBex.Base;
using ObleBex.Service.Contract;
using ObleBex.Screens.Preparation;
using System.Net.NetworkInformation;
using GalaSoft.MvvmLight;
using CommonServiceLocator;
using ObleBex.Global;
using Dalnolin.Log;

namespace ObleBex.Screens.PathInput
{
	public class PathInputVM : VMBase
	{
		private string _inputPath;

		public PathInputVM(
			IFrameNavigationService frameNavigationService, 
			IWindowsPlatformService windowsPlatformService, 
			IStateDataService stateDataService, 
			IProcessHandlingService processHandlingService) 
			: base(frameNavigationService, stateDataService, windowsPlatformService, processHandlingService)
		{
			IsCloseEnabled = true;
			this.InputPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
		}


		public ICommand BrowseCommand
		{
			get { return new RelayCommand(BrowseDirectory); }
		}

		public ICommand InstallCommand
		{
			get { return new RelayCommand(OnInstall); }
		}

		public string InputPath
		{
			get { return _inputPath; }
			set
			{
				_inputPath = value;
				// Raising the change lets bindings see paths set from code, such as a browsed
				// folder.
				RaisePropertyChanged(() => this.InputPath);
			}
		}

		private void BrowseDirectory()
		{
			string folder = _windowsPlatformService.BrowseForDirectory();
			// A null result keeps the current path.
			if (folder != null)
			{
				this.InputPath = folder;
			}
		}

		private void OnInstall()
		{
			// State is set first, so it is already in place when the preparation page is shown.
			_stateDataService.SetStateData(new PreparationData()
			{
				InstallLocation = this.InputPath


			});
			_frameNavigationService.NavigateTo(ScreenKeys.PREPARATION_PAGE);
		}
	}
}
