/*
 * Drives the launch screen. Once the view loads while the shared state holds LaunchData, it
 * fetches an app verification token, starts the app and exits this process. Any failure is logged,
 * shown to the user and leads to the finish page.
 */
using ObleBex.Base;
using ObleBex.Service.Contract;
using System;
using ObleBex.Http;
using ObleBex.Global;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Dalnolin.Log;
using Newtonsoft.Json;

namespace ObleBex.Screens.Launch
{
	public class LaunchVM : VMBase
	{
		private readonly IApiDataService _apiDataService;

		public LaunchVM(
			IFrameNavigationService frameNavigationService,
			IStateDataService stateDataService,
			IWindowsPlatformService windowsPlatformService,
			IApiDataService apiDataService,
			IProcessHandlingService processHandlingService) 
			: base(frameNavigationService, stateDataService, windowsPlatformService, processHandlingService)
		{
			IsCloseEnabled = true;
			_apiDataService = apiDataService;
		}

		public ICommand ViewLoaded
		{
			get { return new RelayCommand(OnViewLoaded); }
		}

		private async void OnViewLoaded()
		{
			if (_stateDataService.GetStateData() is LaunchData)
			{
				try
				{
                    string appToken = await _apiDataService.GetAppVerificationToken();

					Logger.Information("Launcher launching app.."
					+"\n\n"+Uris.ServerURI+"/");
					// The argument string is the token, a space, then the server URI with a
					// trailing slash.
					_processHandlingService.LaunchApp(appToken + " " + Uris.ServerURI + "/");
					// Exit is reached only if LaunchApp returns without throwing.
					_processHandlingService.ExitApp();
				}
				catch (Exception e)
				{
					Logger.Error("App launching error", e);
					_windowsPlatformService.ShowMessage(e.Message, "Error launching app");
					_frameNavigationService.NavigateTo(ScreenKeys.FINISH_PAGE);
				}
			}
		}
	}
}
