/*
 * Drives each installer screen into one failure and checks the page it navigates to and the
 * message it records on the test platform. Failures are made by changing the shared Machine:
 * stopping its backends, writing registry values, pointing a setting at a closed port, or naming
 * files that do not exist. The constructor's Reset puts that machine back in order, so one test's
 * changes do not reach the next. AssertEndsOn reads the recorded navigations in order, so a test
 * that loads two screens checks each result in turn.
 */
using Microsoft.Win32;
using ObleBex.Global;
using ObleBex.Properties;
using ObleBex.Screens.Download;
using ObleBex.Screens.DownloadUpdates;
using ObleBex.Screens.Installation;
using ObleBex.Screens.InstallUpdates;
using ObleBex.Screens.Preparation;
using ObleBex.Screens.Verification;
using System.IO;
using Xunit;

namespace ObleBex.Tests
{
    /// <summary>The errors the screens handle: each ends on its page with its message</summary>
    [Collection("Machine")]
    public class ErrorPathTests
    {
        /// <summary>
        /// Shared with every class in the "Machine" collection, so whatever a test changes on it
        /// has to be undone, either by Reset here or by a finally block.
        /// </summary>
        private readonly Machine _machine;
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test also gets a new
        /// container of services and screens.
        /// </summary>
        private readonly Installer _installer = new Installer();

        public ErrorPathTests(Machine machine)
        {
            _machine = machine;
            // Clears the registry keys, the bucket and Uris.ServerURI that an earlier test in the
            // collection may have left behind.
            machine.Reset();
        }

        [Fact]
        public void Verification_ends_when_both_servers_are_down_or_windows_is_older()
        {
            // With both backends stopped, the verification can reach neither the old nor the new
            // server address.
            _machine.StopBackends();
            // TLS 1.2 switched off: the installer switches it on, in the form it then reads back
            Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\TLS 1.2\Client").SetValue("Enabled", 0);
            try
            {
                _installer.Load<VerificationVM>();
                AssertEndsOn(ScreenKeys.FINISH_PAGE, "Could not connect");
                // The lost connection, not the TLS setting, has to be what ends the check.
                Assert.DoesNotContain(_installer.Platform.Messages, m => m.StartsWith("Enable TLS 1.2"));
            }
            finally
            {
                // Restarted in finally, so a failed assertion cannot leave the servers down for
                // the second half of this test or for later tests; the new server objects listen
                // on the same ports as before.
                _machine.StartBackends();
            }

            // The servers are up again and only the Windows name has changed. Reset writes Windows
            // 10 back for the next test.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion").SetValue("ProductName", "Windows 7 Professional");
            _installer.Load<VerificationVM>();
            AssertEndsOn(ScreenKeys.FINISH_PAGE, "Old Windows");
        }

        [Fact]
        public void Preparation_goes_back_to_path_input_when_the_folder_cannot_be_made()
        {
            // A plain file stands where a folder is expected, so creating "Programs" under it has
            // to fail.
            string file = Path.Combine(_machine.NewFolder(), "a file");
            File.WriteAllText(file, "");

            _installer.Load<PreparationVM>(new PreparationData { InstallLocation = Path.Combine(file, "Programs") });

            // The screen goes back to path input rather than to finish, so another folder can be
            // chosen.
            AssertEndsOn(ScreenKeys.PATHINPUT_PAGE, "Could not create directory");
        }

        [Fact]
        public void A_failed_download_ends_on_finish()
        {
            // The folder is registered as the preparation screen would leave it, so the download
            // can fail only at the package request.
            Machine.Register(RegistryKeys.INSTALLATION_FILE_PATH, _machine.NewFolder());

            // The URL names a package other than the published one, so the package request fails.
            _installer.Load<DownloadVM>(new DownloadData { Url = _machine.NewBackend.Url + "/packages/missing.zip", Version = 7, Group = "Stable" });

            AssertEndsOn(ScreenKeys.FINISH_PAGE, "Download Failed");
        }

        [Fact]
        public void A_download_that_cannot_reach_the_bucket_ends_on_finish()
        {
            Machine.Register(RegistryKeys.INSTALLATION_FILE_PATH, _machine.NewFolder());
            object s3Url = Settings.Default["S3ServiceURL"];
            // Nothing is expected to listen on port 1, so the bucket calls fail while the package
            // still downloads from the new backend. The expected message is the updates error, not
            // "Download Failed".
            Settings.Default["S3ServiceURL"] = "http://127.0.0.1:1";
            try
            {
                _installer.Load<DownloadVM>(new DownloadData { Url = _machine.NewBackend.PackageUrl, Version = 7, Group = "Stable" });

                AssertEndsOn(ScreenKeys.FINISH_PAGE, "Error downloading updates");
            }
            finally
            {
                Settings.Default["S3ServiceURL"] = s3Url;
            }
        }

        [Fact]
        public void A_failed_install_ends_on_finish()
        {
            var downloaded = new DownloadResult();
            // The zip is never written, so the extraction throws, and the message is expected to
            // name the exception type.
            downloaded.Add(new InstallInfo { SourceFilePath = Path.Combine(_machine.NewFolder(), "gone.zip"), TargetDir = _machine.NewFolder(), IsExtraction = true });

            _installer.Load<InstallationVM>(new InstallationData { DownloadResult = downloaded, Version = 7, Group = "Stable" });

            AssertEndsOn(ScreenKeys.FINISH_PAGE, "FileNotFoundException");
        }

        private void AssertEndsOn(string page, string message)
        {
            // Takes the oldest navigation not read yet; a second call returns the one after it.
            Assert.Equal(page, _installer.Navigation.Next().Page);
            // Matches part of a message, so messages may carry more text around the expected
            // words.
            Assert.Contains(_installer.Platform.Messages, m => m.Contains(message));
        }
    }
}
