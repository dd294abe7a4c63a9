/*
 * Sets up the app's dependency container and exposes view models for XAML binding. The static
 * constructor runs once, before first use of the class. It points CommonServiceLocator at
 * SimpleIoc.Default, builds and configures a single frame navigation service, and registers it
 * along with every service interface and screen view model. It then captures the UI dispatcher.
 * MainVM is handed out as one shared instance, while every other screen property resolves a fresh
 * view model under a new GUID key.
 */
namespace ObleBex.ViewModel
{
    using CommonServiceLocator;
    using GalaSoft.MvvmLight.Ioc;
    using ObleBex.Global;
    using ObleBex.Screens.CheckingUpdates;
    using ObleBex.Screens.Download;
    using ObleBex.Screens.DownloadUpdates;
    using ObleBex.Screens.Finish;
    using ObleBex.Screens.Installation;
    using ObleBex.Screens.Launch;
    using ObleBex.Screens.PathInput;
    using ObleBex.Screens.Preparation;
    using ObleBex.Screens.Uninstall;
    using ObleBex.Screens.Verification;
    using ObleBex.Service;
    using ObleBex.Service.Contract;
    using GalaSoft.MvvmLight.Threading;
    using System;

    public class ViewModelLocator
    {
        #region Constructor

        static ViewModelLocator()
        {
            // Must run before any ServiceLocator.Current call, including the ones App startup
            // makes right after it creates this class.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            var navigationService = new FrameNavigationService();

            // Pages are mapped before registration so anything resolving IFrameNavigationService
            // gets the fully configured instance.
            SetupNavigation(navigationService);

            // The factory returns this one prebuilt object, so every resolver shares the same
            // navigation state and page map.
            SimpleIoc.Default.Register<IFrameNavigationService>(() => navigationService);
            // SimpleIoc creates these interface-to-type registrations lazily on first resolve and
            // reuses them for the default key. Constructor parameters, such as those of MainVM,
            // are filled from these registrations.
            SimpleIoc.Default.Register<IStateDataService, StateDataService>();
            SimpleIoc.Default.Register<IWindowsPlatformService, WindowsPlatformService>();
            SimpleIoc.Default.Register<IProcessHandlingService, ProcessHandlingService>();
            SimpleIoc.Default.Register<IInstallerService, InstallerService>();
            SimpleIoc.Default.Register<IApiDataService, ApiDataService>();
            SimpleIoc.Default.Register<IBucketStatusService, BucketStatusService>();
            SimpleIoc.Default.Register<IInstallationStatusService, InstallationStatusService>();
            SimpleIoc.Default.Register<ILauncherMigrationService, LauncherMigrationService>();
            SimpleIoc.Default.Register<IDesktopShortcutService, DesktopShortcutService>();
            SimpleIoc.Default.Register<IAppRegistryService, AppRegistryService>();

            SimpleIoc.Default.Register<MainVM>();
            SimpleIoc.Default.Register<CheckingUpdatesVM>();
            SimpleIoc.Default.Register<DownloadVM>();
            SimpleIoc.Default.Register<DownloadUpdatesVM>();
            SimpleIoc.Default.Register<InstallationVM>();
            SimpleIoc.Default.Register<LaunchVM>();
            SimpleIoc.Default.Register<PathInputVM>();
            SimpleIoc.Default.Register<PreparationVM>();
            SimpleIoc.Default.Register<VerificationVM>();
            SimpleIoc.Default.Register<FinishVM>();
            SimpleIoc.Default.Register<UninstallVM>();

            // Captures the dispatcher of the current thread, so this class must first be touched
            // on the UI thread for later UI-thread marshalling to target it.
            DispatcherHelper.Initialize();
        }

        #endregion

        #region Public Properties

        public MainVM Main
        {
            get
            {
                // With no key, SimpleIoc returns the same MainVM instance on every read.
                return ServiceLocator.Current.GetInstance<MainVM>();
            }
        }

        public CheckingUpdatesVM CheckingUpdates
        {
            get
            {
                // SimpleIoc caches instances per key, so a new GUID on each read yields a new
                // CheckingUpdatesVM every time a page binds here. The other screen properties
                // below follow the same pattern.
                return ServiceLocator.Current.GetInstance<CheckingUpdatesVM>(Guid.NewGuid().ToString());
            }
        }

        public DownloadVM Download
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DownloadVM>(Guid.NewGuid().ToString());
            }
        }

        public DownloadUpdatesVM DownloadUpdates
        {
            get
            {
                return ServiceLocator.Current.GetInstance<DownloadUpdatesVM>(Guid.NewGuid().ToString());
            }
        }

        public InstallationVM Installation
        {
            get
            {
                return ServiceLocator.Current.GetInstance<InstallationVM>(Guid.NewGuid().ToString());
            }
        }

        public LaunchVM Launch
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LaunchVM>(Guid.NewGuid().ToString());
            }
        }

        public PathInputVM PathInput
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PathInputVM>(Guid.NewGuid().ToString());
            }
        }

        public PreparationVM Preparation
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PreparationVM>(Guid.NewGuid().ToString());
            }
        }

        public VerificationVM Verification
        {
            get
            {
                return ServiceLocator.Current.GetInstance<VerificationVM>(Guid.NewGuid().ToString());
            }
        }

        public FinishVM Finish
        {
            get
            {
                return ServiceLocator.Current.GetInstance<FinishVM>(Guid.NewGuid().ToString());
            }
        }

        public UninstallVM Uninstall
        {
            get
            {
                return ServiceLocator.Current.GetInstance<UninstallVM>(Guid.NewGuid().ToString());
            }
        }
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Maps each ScreenKeys value to a page name. MainVM navigates to VERIFICATION_PAGE and
        /// UNINSTALL_PAGE, so at least those keys must stay configured here.
        /// </summary>
        private static void SetupNavigation(FrameNavigationService navigationService)
        {
            navigationService.Configure(ScreenKeys.CHECKINGUPDATES_PAGE, "CheckingUpdatesPage");
            navigationService.Configure(ScreenKeys.DOWNLOAD_PAGE, "DownloadPage");
            navigationService.Configure(ScreenKeys.DOWNLOADUPDATES_PAGE, "DownloadUpdatesPage");
            navigationService.Configure(ScreenKeys.INSTALLATION_PAGE, "InstallationPage");
            navigationService.Configure(ScreenKeys.LAUNCH_PAGE, "LaunchPage");
            navigationService.Configure(ScreenKeys.PATHINPUT_PAGE, "PathInputPage");
            navigationService.Configure(ScreenKeys.PREPARATION_PAGE, "PreparationPage");
            navigationService.Configure(ScreenKeys.VERIFICATION_PAGE, "VerificationPage");
            navigationService.Configure(ScreenKeys.FINISH_PAGE, "FinishPage");
            navigationService.Configure(ScreenKeys.UNINSTALL_PAGE, "UninstallPage");
        }

        #endregion
    }
}
