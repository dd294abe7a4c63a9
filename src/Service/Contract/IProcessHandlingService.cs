/*
 * Contract for exiting, launching and detecting the app, and copying the executing assembly.
 */
namespace ObleBex.Service.Contract
{
    public interface IProcessHandlingService
    {
        void ExitApp();
        void LaunchApp(string arguments);
        bool IsAppRunning();
        void CopyCurrentExecutingAssembly(string targetPath);
        string GetExecutingAssemblyName();
    }
}
