/*
 * Handles WPF application startup and unhandled UI-thread exceptions. Startup refuses to run
 * without an elevated administrator token. It then creates a ViewModelLocator so the service
 * container is filled before the installation-status, platform and process services are resolved
 * from it. If the app has ever been installed and another instance is running, it shuts down.
 */
namespace ObleBex
{
    using CommonServiceLocator;
    using ObleBex.Service.Contract;
    using ObleBex.ViewModel;
    using System;
    using System.Diagnostics;
    using System.Security.Principal;
    using System.Windows;
    using System.Windows.Threading;
    using Dalnolin.Log;

    public partial class App : Application
    {
        #region Private Methods

        void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs ex)
        {
            System.Windows.MessageBox.Show("An unhandled exception occurred: " + ex.Exception.Message + ".\n " + ex.Exception.StackTrace, "Exception", MessageBoxButton.OK, MessageBoxImage.Warning);
            // Leaving Handled false lets the exception keep going after the box is dismissed, so
            // WPF's default crash handling still applies.
            ex.Handled = false;
        }

        void Application_Startup(object sender, StartupEventArgs e)
        {
            #region Check administrator privileges

            // IsInRole(Administrator) is true only for an elevated token under UAC, not merely for
            // membership in the Administrators group.
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            bool hasAdministrativeRight = principal.IsInRole(WindowsBuiltInRole.Administrator);

            if (!hasAdministrativeRight)
            {
                MessageBox.Show("You MUST run Dalnolin as Administrator (right click->Run as Administrator in the Launcher.exe), the app will now be closed. If you need help please contact us!", "Privileges Error", MessageBoxButton.OK);
                Shutdown();
                // Shutdown does not end this method, so the return keeps the setup below from
                // running.
                return;
            }
            #endregion

            // The instance itself is unused; creating it forces the static constructor that
            // registers the services resolved next.
            ViewModelLocator vmLocator = new ViewModelLocator();

            IInstallationStatusService installationStatusService = ServiceLocator.Current.GetInstance<IInstallationStatusService>();
            IWindowsPlatformService windowsPlatformService = ServiceLocator.Current.GetInstance<IWindowsPlatformService>();
            IProcessHandlingService processHandlingService = ServiceLocator.Current.GetInstance<IProcessHandlingService>();

            bool hasAppEverBeenInstalled = false;

            try
            {
                hasAppEverBeenInstalled = installationStatusService.HasAppEverBeenInstalled();
            }
            catch (Exception exception)
            {
                // hasAppEverBeenInstalled stays false here, so the running-instance check below is
                // skipped.
                Logger.Error("Error trying to obtain information about on the registries about the app installation.", exception);

                if (windowsPlatformService.GetWindowsVersion() != WindowsVersion.Win10)
                {
                    windowsPlatformService.ShowMessage("Dalnolin is having trouble obtaining the software version on your PC, this is probably due to an outdated version of Windows! We recommend you updating to Windows 10!", "Error");

                    this.Shutdown();
                }
            }

            // IsAppRunning is only asked after a prior installation is reported.
            if (hasAppEverBeenInstalled && processHandlingService.IsAppRunning())
            {
                windowsPlatformService.ShowMessage("Dalnolin is already running! If you can't find it maybe it is minimized in the tray. Also you can try finding it and killing the process through Task Manager (Ctrl + Alt + Del)", "Error");

                this.Shutdown();
            }
        }

        #endregion
    }
}
