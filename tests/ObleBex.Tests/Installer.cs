using GalaSoft.MvvmLight.Ioc;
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
using ObleBex.ViewModel;
using System;

namespace ObleBex.Tests
{
    /// <summary>
    /// The installer's services and screens joined as ViewModelLocator joins them; only the navigation, the
    /// messages, the folder picker, the command line and the closing of the program are recording ones.
    /// </summary>
    public class Installer
    {
        /// <summary>
        /// This is a container of its own, not SimpleIoc.Default. Each test class instance builds a
        /// new Installer, so no service outlives a test.
        /// </summary>
        private readonly SimpleIoc _ioc = new SimpleIoc();

        public Installer()
        {
            // These four record or answer in place of the user and the system. The tests read them
            // back through the casts below.
            _ioc.Register<IFrameNavigationService, RecordingNavigation>();
            _ioc.Register<IStateDataService, StateDataService>();
            _ioc.Register<IWindowsPlatformService, TestPlatform>();
            _ioc.Register<IProcessHandlingService, TestProcess>();
            // These services are the installer's real ones and reach the registry, the backend and
            // the bucket.
            _ioc.Register<IInstallerService, InstallerService>();
            _ioc.Register<IApiDataService, ApiDataService>();
            _ioc.Register<IBucketStatusService, BucketStatusService>();
            _ioc.Register<IInstallationStatusService, InstallationStatusService>();
            _ioc.Register<ILauncherMigrationService, LauncherMigrationService>();
            _ioc.Register<IDesktopShortcutService, DesktopShortcutService>();
            _ioc.Register<IAppRegistryService, AppRegistryService>();

            // The view-models are registered by type. Screen resolves them under a new key each
            // time.
            _ioc.Register<MainVM>();
            _ioc.Register<CheckingUpdatesVM>();
            _ioc.Register<DownloadVM>();
            _ioc.Register<DownloadUpdatesVM>();
            _ioc.Register<InstallationVM>();
            _ioc.Register<LaunchVM>();
            _ioc.Register<PathInputVM>();
            _ioc.Register<PreparationVM>();
            _ioc.Register<VerificationVM>();
            _ioc.Register<FinishVM>();
            _ioc.Register<UninstallVM>();
        }

        /// <summary>A screen's view-model, new as each page gets it from ViewModelLocator</summary>
        public T Screen<T>() => _ioc.GetInstance<T>(Guid.NewGuid().ToString());

        /// <summary>
        /// With no key, each call gives the one shared instance of this Installer. A service a test
        /// calls is the same object the screens use.
        /// </summary>
        public T Service<T>() => _ioc.GetInstance<T>();

        /// <summary>
        /// These casts hold only while the registrations above name the recording types.
        /// </summary>
        public RecordingNavigation Navigation => (RecordingNavigation)Service<IFrameNavigationService>();
        public TestPlatform Platform => (TestPlatform)Service<IWindowsPlatformService>();
        public TestProcess Process => (TestProcess)Service<IProcessHandlingService>();

        /// <summary>Starts a screen as its page does when loaded, with the state data the previous screen left</summary>
        public T Load<T>(object stateData = null) where T : class
        {
            // The state data is set before the screen is made and loaded, so it is there whichever
            // of the two reads it.
            Service<IStateDataService>().SetStateData(stateData);
            // ViewLoaded is looked up by name, so T must have a public ICommand property of that
            // name.
            T screen = Screen<T>();
            ((System.Windows.Input.ICommand)typeof(T).GetProperty("ViewLoaded").GetValue(screen)).Execute(null);
            return screen;
        }
    }
}
