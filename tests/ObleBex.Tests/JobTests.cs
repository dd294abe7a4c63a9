using Microsoft.Win32;
using ObleBex.Global;
using ObleBex.Http;
using ObleBex.Screens.CheckingUpdates;
using ObleBex.Screens.Download;
using ObleBex.Screens.DownloadUpdates;
using ObleBex.Screens.Finish;
using ObleBex.Screens.Installation;
using ObleBex.Screens.InstallUpdates;
using ObleBex.Screens.Launch;
using ObleBex.Screens.PathInput;
using ObleBex.Screens.Preparation;
using ObleBex.Screens.Uninstall;
using ObleBex.Screens.Verification;
using ObleBex.Service.Contract;
using ObleBex.ViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace ObleBex.Tests
{
    /// <summary>Each job of the installer, from its screen's view-model, against the stand-ins</summary>
    [Collection("Machine")]
    public class JobTests
    {
        /// <summary>
        /// Shared across the collection and reset in the constructor, so each test starts with
        /// nothing installed and an empty bucket.
        /// </summary>
        private readonly Machine _machine;
        private readonly Installer _installer = new Installer();

        public JobTests(Machine machine)
        {
            _machine = machine;
            machine.Reset();
        }

        [Fact]
        public void Start_opens_uninstall_with_its_argument_else_verification()
        {
            // The same MainVM instance is loaded twice, and the arguments are read at each load.
            // The first load has the uninstall argument and the second does not, so the two
            // navigations are expected in that order.
            _installer.Platform.Arguments = new[] { "Launcher.exe", RegistryKeys.UNINSTALL_PARAM };
            _installer.Service<MainVM>().ViewLoaded.Execute(null);
            _installer.Platform.Arguments = new[] { "Launcher.exe" };
            _installer.Service<MainVM>().ViewLoaded.Execute(null);

            Assert.Equal(ScreenKeys.UNINSTALL_PAGE, _installer.Navigation.Next().Page);
            Assert.Equal(ScreenKeys.VERIFICATION_PAGE, _installer.Navigation.Next().Page);
        }

        [Fact]
        public void Verification_uses_the_new_server_and_sends_each_install_state_its_way()
        {
            // With nothing registered, verification sends the user to choose a folder, and on the
            // way it switches the server address from the old backend to the new one.
            _installer.Load<VerificationVM>();
            Assert.Equal(ScreenKeys.PATHINPUT_PAGE, _installer.Navigation.Next().Page);
            Assert.Equal(_machine.NewBackend.Url, Uris.ServerURI);

            // An app at the published version is on disk and in the registry. Verification goes on
            // to check for updates and writes the uninstall entry, the local data path, the
            // plugins path and the URL handler under "jurojin".
            string installed = InstalledApp(Machine.PublishedVersion);
            _installer.Load<VerificationVM>();
            Assert.Equal(ScreenKeys.CHECKINGUPDATES_PAGE, _installer.Navigation.Next().Page);
            Assert.Contains(RegistryKeys.UNINSTALL_PARAM, (string)UninstallEntry().GetValue(RegistryKeys.UNINSTALL_PARAM_KEY_NAME));
            Assert.NotNull(Machine.Registered(RegistryKeys.APP_LOCALDATA_PATH));
            Assert.Equal(Path.Combine(installed, Paths.AppInstallationDirectoryName, Paths.PluginsFolder), Machine.Registered(RegistryKeys.PLUGINS_PATH));
            // An empty name reads the default value of the command key, so the assertion only
            // needs the handler to be set.
            Assert.NotNull(Registry.ClassesRoot.OpenSubKey(@"jurojin\shell\open\command").GetValue(string.Empty));

            // The version recorded by InstalledApp stays, but the registered folder is now empty,
            // and verification sends the user to download the package the new backend publishes.
            Machine.Register(RegistryKeys.INSTALLATION_FILE_PATH, _machine.NewFolder());
            _installer.Load<VerificationVM>();
            var (page, state) = _installer.Navigation.Next();
            Assert.Equal(ScreenKeys.DOWNLOAD_PAGE, page);
            var download = Assert.IsType<DownloadData>(state);
            // Comparing the two tuples checks the URL, version and group together.
            Assert.Equal((_machine.NewBackend.PackageUrl, Machine.PublishedVersion, Machine.PublishedGroup), (download.Url, download.Version, download.Group));
        }

        [Fact]
        public void Path_input_goes_to_preparation_with_the_chosen_folder()
        {
            // The recording folder picker returns this folder when the screen browses.
            _installer.Platform.ChosenFolder = _machine.NewFolder();
            var screen = _installer.Screen<PathInputVM>();

            // Browse runs before Install, so the folder Install hands on is the one just picked.
            screen.BrowseCommand.Execute(null);
            screen.InstallCommand.Execute(null);

            var (page, state) = _installer.Navigation.Next();
            Assert.Equal(ScreenKeys.PREPARATION_PAGE, page);
            Assert.Equal(_installer.Platform.ChosenFolder, ((PreparationData)state).InstallLocation);
        }

        [Fact]
        public void Preparation_creates_the_folder_and_records_it()
        {
            // A subfolder that does not exist yet, so the test shows that preparation creates it.
            string folder = Path.Combine(_machine.NewFolder(), "Programs");

            _installer.Load<PreparationVM>(new PreparationData { InstallLocation = folder });

            Assert.Equal(ScreenKeys.VERIFICATION_PAGE, _installer.Navigation.Next().Page);
            Assert.True(Directory.Exists(folder));
            Assert.Equal(folder, Machine.Registered(RegistryKeys.INSTALLATION_FILE_PATH));
            Assert.Equal(_installer.Service<IInstallationStatusService>().AppPreferredLocalDataFolderLocation(), Machine.Registered(RegistryKeys.APP_LOCALDATA_PATH));
        }

        [Fact]
        public void First_download_gets_the_package_and_the_plugins()
        {
            string folder = _machine.NewFolder();
            Machine.Register(RegistryKeys.INSTALLATION_FILE_PATH, folder);
            // Both keys are under the "Plugins/" prefix, which the platform service lists for the
            // folder named "Plugins".
            _machine.PutInBucket("Plugins/a.dll", "plugin a");
            _machine.PutInBucket("Plugins/b.dll", "plugin b");
            // A status check before, on the same shared service, adds no folder to the download
            _installer.Service<IBucketStatusService>().GetS3FoldersWithUpdatesNeeded(Machine.PublishedGroup);

            _installer.Load<DownloadVM>(new DownloadData { Url = _machine.NewBackend.PackageUrl, Version = Machine.PublishedVersion, Group = Machine.PublishedGroup });

            var (page, state) = _installer.Navigation.Next();
            Assert.Equal(ScreenKeys.INSTALLATION_PAGE, page);
            var installation = (InstallationData)state;
            Assert.Equal(Machine.PublishedVersion, installation.Version);
            // Single requires exactly one entry marked as the software version. That entry is the
            // package, and it is extracted rather than copied.
            var package = installation.DownloadResult.InstallInfo.Single(i => i.IsSoftwareVersion);
            Assert.True(package.IsExtraction);
            // The downloaded file has to match the published zip byte for byte.
            Assert.Equal(File.ReadAllBytes(_machine.PackagePath), File.ReadAllBytes(package.SourceFilePath));
            var plugins = installation.DownloadResult.InstallInfo.Where(i => !i.IsSoftwareVersion).ToList();
            // The plugins may download in any order, so their contents are sorted before the
            // comparison.
            Assert.Equal(new[] { "plugin a", "plugin b" }, plugins.Select(i => File.ReadAllText(i.SourceFilePath)).OrderBy(c => c));
            Assert.All(plugins, i => Assert.EndsWith(Paths.PluginsFolder, i.TargetDir));
        }

        [Fact]
        public void Checking_updates_downloads_what_is_outdated_and_launches_what_is_not()
        {
            _machine.PutInBucket("Plugins/a.dll", "plugin a");
            // The app is installed one version behind the published one, and the plugin is not on
            // disk yet.
            string folder = InstalledApp(Machine.PublishedVersion - 1);
            // No verification screen runs first in this test, so the new backend is set here,
            // where verification would have set it.
            Uris.ServerURI = _machine.NewBackend.Url;

            _installer.Load<CheckingUpdatesVM>();
            var (page, state) = _installer.Navigation.Next();
            Assert.Equal(ScreenKeys.DOWNLOADUPDATES_PAGE, page);
            var updates = (DownloadUpdatesData)state;
            Assert.True(updates.IsAppOutdated);
            Assert.Equal(Machine.PublishedVersion, updates.Version);
            // The only outdated object is the bucket plugin, named by its full key with the folder
            // prefix.
            Assert.Equal("Plugins/a.dll", updates.OutdatedFolders.Single().OutdatedObjects.Single().Name);

            // Second pass: the registry now holds the published version, and the plugin sits at
            // the registered plugins path with the bucket's content. Nothing is pending, so the
            // screen goes to launch.
            Machine.Register(RegistryKeys.INSTALLED_VERSION_NUMBER, Machine.PublishedVersion);
            string plugins = Path.Combine(folder, Paths.AppInstallationDirectoryName, Paths.PluginsFolder);
            Directory.CreateDirectory(plugins);
            File.WriteAllText(Path.Combine(plugins, "a.dll"), "plugin a");
            Machine.Register(RegistryKeys.PLUGINS_PATH, plugins);
            _installer.Load<CheckingUpdatesVM>();
            (page, state) = _installer.Navigation.Next();
            Assert.Equal(ScreenKeys.LAUNCH_PAGE, page);
            // The path to launch is built from the registered installation folder, the app
            // directory and the exe name.
            Assert.Equal(Path.Combine(folder, Paths.AppInstallationDirectoryName, Paths.AppExeName), ((LaunchData)state).AppExePath);
        }

        [Fact]
        public void Download_updates_gets_what_is_pending_else_launches()
        {
            Machine.Register(RegistryKeys.INSTALLATION_FILE_PATH, _machine.NewFolder());
            _machine.PutInBucket("Plugins/a.dll", "plugin a");
            // The outdated folders come from the service itself, as the checking screen would
            // produce them, rather than being built by hand.
            var outdated = _installer.Service<IBucketStatusService>().GetS3FoldersWithUpdatesNeeded(Machine.PublishedGroup);

            _installer.Load<DownloadUpdatesVM>(new DownloadUpdatesData { OutdatedFolders = outdated });
            var (page, state) = _installer.Navigation.Next();
            Assert.Equal(ScreenKeys.INSTALLATION_PAGE, page);
            Assert.Equal("plugin a", File.ReadAllText(((InstallationData)state).DownloadResult.InstallInfo.Single().SourceFilePath));

            // With no outdated folders given, there is nothing to download and the screen goes
            // straight to launch.
            _installer.Load<DownloadUpdatesVM>(new DownloadUpdatesData());
            Assert.Equal(ScreenKeys.LAUNCH_PAGE, _installer.Navigation.Next().Page);
        }

        [Fact]
        public void Install_extracts_copies_records_and_sets_up_the_launcher()
        {
            string folder = _machine.NewFolder();
            Machine.Register(RegistryKeys.INSTALLATION_FILE_PATH, folder);
            string package = Path.Combine(_machine.NewFolder(), "app.zip");
            // The zip holds the exe and two dlls inside the app directory, so extracting it into
            // the installation folder fills appFolder.
            Machine.MakePackage(package, Paths.AppExeName, "core.dll", "ui.dll");
            string plugin = Path.Combine(_machine.NewFolder(), "a.dll");
            File.WriteAllText(plugin, "plugin a");
            string appFolder = Path.Combine(folder, Paths.AppInstallationDirectoryName);
            var downloaded = new DownloadResult();
            // The package is extracted into the installation folder, while the plugin is a plain
            // copy into the plugins subfolder.
            downloaded.Add(new InstallInfo { SourceFilePath = package, TargetDir = folder, IsExtraction = true, IsSoftwareVersion = true });
            downloaded.Add(new InstallInfo { SourceFilePath = plugin, TargetDir = Path.Combine(appFolder, Paths.PluginsFolder) });

            _installer.Load<InstallationVM>(new InstallationData { DownloadResult = downloaded, Version = Machine.PublishedVersion, Group = Machine.PublishedGroup });

            Assert.Equal(ScreenKeys.LAUNCH_PAGE, _installer.Navigation.Next().Page);
            // GetFiles lists only the top level, so the plugin in its subfolder does not appear
            // here.
            Assert.Equal(new[] { "core.dll", Paths.AppExeName, "ui.dll" }, Directory.GetFiles(appFolder).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Equal("plugin a", File.ReadAllText(Path.Combine(appFolder, Paths.PluginsFolder, "a.dll")));
            Assert.Equal(Machine.PublishedVersion, Machine.Registered(RegistryKeys.INSTALLED_VERSION_NUMBER));
            Assert.Equal(Machine.PublishedGroup, Machine.Registered(RegistryKeys.INSTALLED_VERSION_GROUP));
            // Three is the number of files in the package, so the copied plugin is not counted.
            Assert.Equal(3, Machine.Registered(RegistryKeys.AMOUNT_OF_FILES));
            Assert.Contains(RegistryKeys.UNINSTALL_PARAM, (string)UninstallEntry().GetValue(RegistryKeys.UNINSTALL_PARAM_KEY_NAME));
            // Install also puts the launcher exe in its own directory inside the app folder.
            Assert.True(File.Exists(Path.Combine(appFolder, Paths.AppLauncherDirectoryName, Paths.AppLauncherExeName)));
        }

        [Fact]
        public void Launch_starts_the_app_with_a_token_and_the_server_then_closes()
        {
            // InstalledApp's exe is a script that writes its arguments to launched.txt beside
            // itself.
            string appFolder = Path.Combine(InstalledApp(Machine.PublishedVersion), Paths.AppInstallationDirectoryName);

            _installer.Load<LaunchVM>(new LaunchData());

            string launched = Path.Combine(appFolder, "launched.txt");
            // Launch runs in the background, so the test polls for up to 600 × 100 ms = 60 s until
            // the script has written its file and the program's exit has been recorded.
            for (int i = 0; i < 600 && !(File.Exists(launched) && _installer.Process.Exited); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(_installer.Process.Exited);
            // The file holds the single token the old backend issued, a space, then the old
            // server's URL with a trailing slash. No verification ran, so Uris still points at the
            // old backend.
            Assert.Equal(_machine.OldBackend.IssuedTokens.Single() + " " + _machine.OldBackend.Url + "/", File.ReadAllText(launched).Trim());
        }

        [Fact]
        public void Finish_closes_the_program()
        {
            // The recording process service notes the exit instead of closing the test host.
            _installer.Screen<FinishVM>().FinishCommand.Execute(null);

            Assert.True(_installer.Process.Exited);
        }

        [Fact]
        public void Uninstall_removes_the_files_the_config_and_the_registry_entries()
        {
            string appFolder = Path.Combine(InstalledApp(Machine.PublishedVersion), Paths.AppInstallationDirectoryName);
            string config = _machine.NewFolder();
            File.WriteAllText(Path.Combine(config, "settings.json"), "{}");
            Machine.Register(RegistryKeys.APP_LOCALDATA_PATH, config);
            // The uninstall entry is created so that its removal can be checked afterwards.
            UninstallEntry(true);
            var screen = _installer.Screen<UninstallVM>();
            // Without this flag the config folder would not be part of the uninstall.
            screen.DeleteConfigFiles = true;

            screen.UninstallCommand.Execute(null);

            // Uninstall finishes in the background, so the test waits up to 300 × 100 ms = 30 s
            // for the Done state.
            for (int i = 0; i < 300 && screen.State != UninstallState.Done; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(UninstallState.Done, screen.State);
            // GetFileSystemEntries throws when the folder is missing, so the check also requires
            // the app folder and the config folder to still exist, only empty.
            Assert.Empty(Directory.GetFileSystemEntries(appFolder));
            Assert.Empty(Directory.GetFileSystemEntries(config));
            // The app's whole registry key is gone, not only the values InstalledApp wrote.
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"Software\" + RegistryKeys.APP_KEY));
            Assert.Null(UninstallEntry());
        }

        /// <summary>An app installed in a new folder: the app's exe (which writes down its arguments) and a file,
        /// with the version, the group and the file count recorded</summary>
        private string InstalledApp(int version)
        {
            string folder = _machine.NewFolder();
            string appFolder = Path.Combine(folder, Paths.AppInstallationDirectoryName);
            Directory.CreateDirectory(appFolder);
            string exe = Path.Combine(appFolder, Paths.AppExeName);
            // A shell script with a shebang stands in for the exe; it writes "$@", all its
            // arguments on one line, to launched.txt.
            File.WriteAllText(exe, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/launched.txt\"\n");
            // WaitForExit makes sure the script is executable before any test launches it.
            Process.Start("chmod", "+x \"" + exe + "\"").WaitForExit();
            // The script and this file make up the two files recorded below as AMOUNT_OF_FILES.
            File.WriteAllText(Path.Combine(appFolder, "core.dll"), "core");
            Machine.Register(RegistryKeys.INSTALLATION_FILE_PATH, folder);
            Machine.Register(RegistryKeys.INSTALLED_VERSION_NUMBER, version);
            Machine.Register(RegistryKeys.INSTALLED_VERSION_GROUP, Machine.PublishedGroup);
            Machine.Register(RegistryKeys.AMOUNT_OF_FILES, 2);
            return folder;
        }

        private static RegistryKey UninstallEntry(bool create = false)
        {
            string key = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + RegistryKeys.APP_KEY;
            // Create opens the key or makes it. Otherwise OpenSubKey returns null when the key is
            // absent, which the uninstall test asserts.
            return create ? Registry.LocalMachine.CreateSubKey(key) : Registry.LocalMachine.OpenSubKey(key);
        }
    }
}
