using ObleBex.Service;
using ObleBex.Service.Contract;

namespace ObleBex.Tests
{
    /// <summary>The real process handling, but closing the program is recorded</summary>
    public class TestProcess : ProcessHandlingService, IProcessHandlingService
    {
        public TestProcess(IInstallationStatusService installationStatus) : base(installationStatus)
        {
        }

        public bool Exited { get; private set; }

        public new void ExitApp() => Exited = true;
    }
}
