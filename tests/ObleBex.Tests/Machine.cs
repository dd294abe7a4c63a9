using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Backend;
using Ionic.Zip;
using Microsoft.Win32;
using ObleBex.Global;
using ObleBex.Http;
using ObleBex.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace ObleBex.Tests
{
    /// <summary>
    /// xUnit makes one Machine for all classes marked [Collection("Machine")] and does not run
    /// those classes in parallel with one another.
    /// </summary>
    [CollectionDefinition("Machine")]
    public class MachineCollection : ICollectionFixture<Machine>
    {
    }

    /// <summary>
    /// A Windows 10 machine as far as the installer can tell: Mono's registry in a folder of the run, and the
    /// backend (old and new address) and S3 stand-ins on 127.0.0.1, which the installer's settings point at.
    /// </summary>
    public class Machine : IDisposable
    {
        public const int PublishedVersion = 7;
        public const string PublishedGroup = "Stable";
        public const string Bucket = "jurojin-productive";

        private readonly Process _s3;
        private readonly AmazonS3Client _s3Client;
        /// <summary>
        /// The ports are picked once, so servers restarted by StartBackends keep the addresses
        /// already stored in Settings.
        /// </summary>
        private readonly int _oldPort = FreePort(), _newPort = FreePort();

        public Machine()
        {
            // A new folder per run, so runs never share files, registry data or bucket data.
            Root = Path.Combine(Path.GetTempPath(), "dalnolin-tests-" + Guid.NewGuid().ToString("N"));
            // Set first, before anything below or Reset touches the registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));

            PackagePath = Path.Combine(Root, "published", "app.zip");
            MakePackage(PackagePath, "DalnolinUI.exe", "core.dll");
            // The backends are started before Settings are written, because Settings take their
            // URLs.
            StartBackends();

            int s3Port = FreePort();
            string repository = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repository, "Dalnolin.sln")))
            {
                repository = Path.GetDirectoryName(repository);
            }
            _s3 = Process.Start(new ProcessStartInfo("node", $"start.js --port {s3Port} --directory \"{Path.Combine(Root, "s3")}\"")
            {
                WorkingDirectory = Path.Combine(repository, "stubs", "s3"),
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            string s3Url = "http://127.0.0.1:" + s3Port;
            Assert.Contains(s3Url, _s3.StandardOutput.ReadLine());

            // Settings.Default is shared by the process, so the installer's services in every test
            // use these addresses.
            Settings.Default["ServerURI"] = OldBackend.Url;
            Settings.Default["NewServerURI"] = NewBackend.Url;
            Settings.Default["S3ServiceURL"] = s3Url;
            _s3Client = new AmazonS3Client(new BasicAWSCredentials("YOUR_AWS_ACCESS_KEY", "YOUR_AWS_SECRET_KEY"), new AmazonS3Config
            {
                ServiceURL = s3Url,
                ForcePathStyle = true,
                RequestChecksumCalculation = RequestChecksumCalculation.WHEN_REQUIRED
            });
        }

        public string Root { get; }
        public string PackagePath { get; }
        public BackendServer OldBackend { get; private set; }
        public BackendServer NewBackend { get; private set; }

        /// <summary>A new Windows 10 with nothing of the app installed and an empty bucket; Uris as at start</summary>
        public void Reset()
        {
            // With false, deleting a key that does not exist throws no exception, so Reset also
            // works on a fresh registry.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\" + RegistryKeys.APP_KEY, false);
            // CreateSubKey makes sure the Uninstall parent exists before its child is deleted.
            Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall").DeleteSubKeyTree(RegistryKeys.APP_KEY, false);
            Registry.ClassesRoot.DeleteSubKeyTree("jurojin", false);
            // Windows 10, the version that passes verification; one error test changes it to
            // Windows 7.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion").SetValue("ProductName", "Windows 10 Pro");
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            Uris.ServerURI = OldBackend.Url;

            // A single list call without a continuation token, so only the first page of keys is
            // deleted. The tests put only a few objects in the bucket.
            foreach (var s3Object in _s3Client.ListObjectsV2(new ListObjectsV2Request { BucketName = Bucket }).S3Objects ?? new System.Collections.Generic.List<S3Object>())
            {
                _s3Client.DeleteObject(Bucket, s3Object.Key);
            }
        }

        public void StartBackends()
        {
            // New server objects on the same ports each time, publishing the same package, version
            // and group.
            OldBackend = new BackendServer(_oldPort, PackagePath, PublishedVersion, PublishedGroup);
            NewBackend = new BackendServer(_newPort, PackagePath, PublishedVersion, PublishedGroup);
            OldBackend.Start();
            NewBackend.Start();
        }

        public void StopBackends()
        {
            OldBackend.Stop();
            NewBackend.Stop();
        }

        public string NewFolder()
        {
            // The "N" format gives 32 hex digits without hyphens.
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public void PutInBucket(string key, string content)
        {
            _s3Client.PutObject(new PutObjectRequest { BucketName = Bucket, Key = key, ContentBody = content, UseChunkEncoding = false });
        }

        /// <summary>An app package as the backend publishes it: a Dalnolin folder with the files</summary>
        public static void MakePackage(string zipPath, params string[] files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
            using (var zip = new ZipFile())
            {
                // The app directory entry comes first, then each file under it with the text
                // "content of " and its name.
                zip.AddDirectoryByName(Paths.AppInstallationDirectoryName);
                foreach (string file in files)
                {
                    zip.AddEntry(Paths.AppInstallationDirectoryName + "/" + file, "content of " + file);
                }
                zip.Save(zipPath);
            }
        }

        public static void Register(string name, object value)
        {
            // CreateSubKey makes the app key when it is missing, so Register works right after
            // Reset has deleted it.
            Registry.LocalMachine.CreateSubKey(@"Software\" + RegistryKeys.APP_KEY).SetValue(name, value);
        }

        public static object Registered(string name)
        {
            // Returns null when the app key is absent, as after Reset or uninstall, as well as
            // when the value is missing.
            return Registry.LocalMachine.OpenSubKey(@"Software\" + RegistryKeys.APP_KEY)?.GetValue(name);
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port. The listener is stopped at once so the
            // port can be bound by the server.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            StopBackends();
            _s3.Kill();
            // Deleting Root removes the registry, the bucket data and every folder the tests made.
            Directory.Delete(Root, true);
        }
    }
}
