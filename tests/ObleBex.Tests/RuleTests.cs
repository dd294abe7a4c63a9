/*
 * Tests the rules the install jobs rest on, using a shared Machine fixture that every test resets
 * in its constructor. Each test sets up machine state through the fixture, such as registry
 * values, bucket objects and fresh folders. It then asks services taken from an Installer for a
 * verdict: whether the app is outdated, which bucket objects are outdated, what an install reports
 * through its callback, or what an uninstall leaves. Tests in the same xUnit collection run one
 * after another, so they do not share the fixture at the same time.
 */
using Ionic.Zip;
using Microsoft.Win32;
using ObleBex.Global;
using ObleBex.Screens.InstallUpdates;
using ObleBex.Service.Contract;
using S3Repository.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace ObleBex.Tests
{
    /// <summary>The rules that the jobs rest on: what is outdated, and what an install refuses or keeps</summary>
    [Collection("Machine")]
    public class RuleTests
    {
        private readonly Machine _machine;
        private readonly Installer _installer = new Installer();

        public RuleTests(Machine machine)
        {
            _machine = machine;
            // xUnit builds a new instance for each test, so this reset runs before every test.
            machine.Reset();
        }

        [Fact]
        public void App_is_outdated_by_version_group_missing_folder_or_file_count()
        {
            var status = _installer.Service<IInstallationStatusService>();
            string folder = _machine.NewFolder();
            string appFolder = Path.Combine(folder, Paths.AppInstallationDirectoryName);
            Directory.CreateDirectory(appFolder);
            File.WriteAllText(Path.Combine(appFolder, Paths.AppExeName), "app");
            // The installation path points at the parent folder, and the app itself is expected in
            // its AppInstallationDirectoryName subfolder.
            Machine.Register(RegistryKeys.INSTALLATION_FILE_PATH, folder);
            Machine.Register(RegistryKeys.INSTALLED_VERSION_NUMBER, 7);
            Machine.Register(RegistryKeys.INSTALLED_VERSION_GROUP, "Stable");
            Machine.Register(RegistryKeys.AMOUNT_OF_FILES, 1);

            // The baseline matches everything: version 7, group Stable, one file on disk and a
            // count of 1.
            Assert.False(status.IsOutdated(7, "Stable"));
            Assert.True(status.IsOutdated(8, "Stable"));
            Assert.True(status.IsOutdated(7, "Beta"));
            // The count now says 2 while the folder still holds one file, so the app is outdated.
            Machine.Register(RegistryKeys.AMOUNT_OF_FILES, 2);
            Assert.True(status.IsOutdated(7, "Stable"));
            // A missing file count also counts as outdated.
            Registry.LocalMachine.OpenSubKey(@"Software\" + RegistryKeys.APP_KEY, true).DeleteValue(RegistryKeys.AMOUNT_OF_FILES);
            Assert.True(status.IsOutdated(7, "Stable"));
            Machine.Register(RegistryKeys.AMOUNT_OF_FILES, 1);
            // With the count restored, removing the app folder alone is enough to make the app
            // outdated.
            Directory.Delete(appFolder, true);
            Assert.True(status.IsOutdated(7, "Stable"));
        }

        [Fact]
        public void Bucket_files_are_outdated_when_newer_of_other_size_or_missing()
        {
            // Four cases: same name and content, a local copy of another size, a local copy dated
            // a day earlier, and no local copy at all.
            _machine.PutInBucket("Plugins/same.dll", "same");
            _machine.PutInBucket("Plugins/resized.dll", "resized");
            _machine.PutInBucket("Plugins/newer.dll", "newer");
            _machine.PutInBucket("Plugins/missing.dll", "missing");
            string plugins = _machine.NewFolder();
            File.WriteAllText(Path.Combine(plugins, "same.dll"), "same");
            File.WriteAllText(Path.Combine(plugins, "resized.dll"), "resized, longer");
            File.WriteAllText(Path.Combine(plugins, "newer.dll"), "newer");
            File.SetLastWriteTimeUtc(Path.Combine(plugins, "newer.dll"), DateTime.UtcNow.AddDays(-1));
            Machine.Register(RegistryKeys.PLUGINS_PATH, plugins);

            // Only the unchanged file is left out of the outdated list.
            Assert.Equal(new[] { "Plugins/missing.dll", "Plugins/newer.dll", "Plugins/resized.dll" }, Outdated("Stable"));

            // When the plugins path does not exist, every bucket file is outdated.
            Machine.Register(RegistryKeys.PLUGINS_PATH, Path.Combine(plugins, "gone"));
            Assert.Equal(4, Outdated("Stable").Count);
        }

        [Fact]
        public void A_user_group_gets_its_own_files_and_the_stable_files_it_lacks()
        {
            _machine.PutInBucket("Plugins/common.dll", "stable common");
            _machine.PutInBucket("Plugins/shared.dll", "stable shared");
            _machine.PutInBucket("PluginsBeta/shared.dll", "beta shared");

            // For Beta, common.dll exists only under Plugins, so the stable copy is taken.
            // shared.dll exists in both folders, so the Beta copy wins.
            var folders = new Installer().Service<IBucketStatusService>().GetS3FoldersWithUpdatesNeeded("Beta");

            Assert.Equal(new[] { "Plugins/common.dll", "PluginsBeta/shared.dll" }, folders.SelectMany(f => f.OutdatedObjects).Select(o => o.Name).OrderBy(n => n));
            // Both bucket folders fill the same local plugins folder.
            Assert.All(folders, f => Assert.Equal(Paths.PluginsFolder, f.Bucket.LocalFolderName));
        }

        [Fact]
        public void Install_refuses_a_zip_entry_outside_the_target()
        {
            string target = _machine.NewFolder();
            string package = Path.Combine(_machine.NewFolder(), "evil.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("Dalnolin/app.exe", "app");
                zip.Save(package);
            }
            using (var zip = ZipFile.Read(package))
            {
                // The entry is renamed after it is saved so that its path climbs out of the target
                // folder.
                zip["Dalnolin/app.exe"].FileName = "../escaped.exe";
                zip.Save();
            }

            var result = Install(package, target);

            Assert.IsType<InvalidDataException>(result.Error);
            // Checks that nothing was written beside the target folder.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(target), "escaped.exe")));
        }

        [Fact]
        public void Install_blames_the_antivirus_when_files_are_missing_after_extraction()
        {
            string package = Path.Combine(_machine.NewFolder(), "app.zip");
            using (var zip = new ZipFile())
            {
                zip.AddEntry("Dalnolin/app.exe", "app");
                zip.AddEntry("Dalnolin/core.dll", "core");
                zip.Save(package);
            }

            var result = Install(package, _machine.NewFolder());

            // The failure arrives as the callback's result, not as a thrown exception.
            Assert.IsType<Ionic.Zip.BadStateException>(result.Error);
            Assert.Contains("antivirus", result.Error.Message);
        }

        [Fact]
        public void Uninstall_keeps_the_config_data_unless_told_to_delete_it()
        {
            var installer = _installer.Service<IInstallerService>();
            string config = _machine.NewFolder();
            File.WriteAllText(Path.Combine(config, "settings.json"), "{}");
            Machine.Register(RegistryKeys.APP_LOCALDATA_PATH, config);
            string app = _machine.NewFolder();
            File.WriteAllText(Path.Combine(app, Paths.AppExeName), "app");

            installer.Uninstall(app, false);
            Assert.Empty(Directory.GetFiles(app));
            // Uninstalling without the delete flag empties the app folder but leaves settings.json
            // alone.
            Assert.Single(Directory.GetFiles(config));

            // Run again on the already emptied app folder, this time with the delete flag, which
            // also clears the config folder.
            installer.Uninstall(app, true);
            Assert.Empty(Directory.GetFiles(config));
        }

        private List<string> Outdated(string group)
        {
            // Flattens the outdated objects of all folders into sorted names, so the order of the
            // folders does not affect the comparison.
            return _installer.Service<IBucketStatusService>().GetS3FoldersWithUpdatesNeeded(group)
                .SelectMany(f => f.OutdatedObjects).Select(o => o.Name).OrderBy(n => n).ToList();
        }

        private InstallResult Install(string package, string target)
        {
            var finished = new TaskCompletionSource<InstallResult>();
            // Install reports through a callback; the TaskCompletionSource turns that callback
            // into a task the test can wait on.
            _installer.Service<IInstallerService>().Install(new List<InstallInfo> { new InstallInfo { SourceFilePath = package, TargetDir = target, IsExtraction = true, IsSoftwareVersion = true } }, null, finished.SetResult);
            // If no result arrives within 60 seconds, the test fails here instead of hanging.
            Assert.True(finished.Task.Wait(TimeSpan.FromSeconds(60)));
            return finished.Task.Result;
        }
    }
}
