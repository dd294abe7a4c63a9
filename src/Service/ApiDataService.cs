/*
 * Checks the app's update status against a backend and downloads update files. GetAppVersion,
 * GetAppVerificationToken and both ping methods post a JSON-serialized HashedRequest through one
 * shared HttpClient via RequestServer. Apart from PingOldServer, each retries once on a
 * non-success status after changing the process-wide ServicePointManager settings. Download turns
 * DownloadUpdatesData into a list of DownloadInfo and fetches each item through a Downloader whose
 * progress is forwarded to the caller. It then writes the bytes to disk and passes a
 * DownloadResult of InstallInfo entries, or the error, to onCompleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using DeviceIdentifierAPI;
using ObleBex.Http;
using ObleBex.Screens.DownloadUpdates;
using ObleBex.Screens.InstallUpdates;
using Dalnolin.Log;
using Newtonsoft.Json;
using S3Repository.Model;
using S3Repository.Services;
using ObleBex.Global;
using ObleBex.Service.Contract;

namespace ObleBex.Service
{
    public class ApiDataService : IApiDataService
    {
        private readonly IWindowsPlatformService _windowsPlatformService;
        private readonly Downloader _downloader;
        /// <summary>
        /// Static, so each new instance replaces the client, and every instance then uses the one
        /// created last.
        /// </summary>
        private static System.Net.Http.HttpClient _client;
        /// <summary>
        /// Holds the current progress subscription so HookDownloadProgress can dispose it before
        /// subscribing again, leaving only the latest callback attached.
        /// </summary>
        private IDisposable _progressSubscription;

        public ApiDataService(IWindowsPlatformService windowsPlatformService)
        {
            _windowsPlatformService = windowsPlatformService;
            _downloader = new Downloader();
            _client = new System.Net.Http.HttpClient();
            _client.Timeout = TimeSpan.FromMinutes(10);
            _client.DefaultRequestHeaders.ExpectContinue = false;
            _client.DefaultRequestHeaders.ConnectionClose = false;
        }

        /// <summary>
        /// Returns the raw response without checking its status, leaving the retry decision to each
        /// caller.
        /// </summary>
        private async Task<System.Net.Http.HttpResponseMessage> RequestServer(string uri, HashedRequest hashedRequest)
        {
            return await _client.PostAsync(uri,
                new System.Net.Http.StringContent(JsonConvert.SerializeObject(hashedRequest), Encoding.UTF8,
                    "application/json"));
        }

        public async Task<(string url, int version, string group)> GetAppVersion()
        {
            // The device report is built on a thread-pool thread so the awaiting caller is not
            // blocked while it is gathered.
            var deviceReport = await Task.Run(() => new DeviceIdentifier().GetDeviceReport());
            var hashedRequest = new HashedRequest().Payload(new ConnectionGroupRequest {deviceReport = deviceReport});

            try
            {
                var response = await RequestServer(Uris.ConnectionGroupURI, hashedRequest);
                var responseString = await response.Content.ReadAsStringAsync();

                // ServicePointManager settings are process-wide, so they stay in force for every
                // later request in the process, not just this retry.
                if (!response.IsSuccessStatusCode)
                {
                    //Force Tls12 and expect100continue for the https request
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    response = await RequestServer(Uris.ConnectionGroupURI, hashedRequest);

                    if (!response.IsSuccessStatusCode)
                        throw new HttpException((int) response.StatusCode, "Error on second attempt of get group");


                    responseString = await response.Content.ReadAsStringAsync();
                    Logger.Information("Get group response fixed after tls");
                }

                Logger.Information("Groupversion response no errors", responseString);

                // The body is deserialized as a hashed envelope, and Unhash yields the
                // ConnectionGroupResponse holding url, version and group.
                var responseModel = JsonConvert.DeserializeObject<HashedResponse<ConnectionGroupResponse>>(responseString);
                var unhashed = responseModel.Unhash();

                return (unhashed.url, unhashed.version, unhashed.group);
            }
            catch (Exception e)
            {
                Logger.Error("Error on getAppVersion", e);
            }

            // Reached only after an exception; ("", 0, "") is how callers see any failure,
            // including a bad status on both attempts.
            return ("",0, "");
        }

        /// <summary>
        /// Has no try/catch, so network errors and a second non-success status propagate to the
        /// caller. The body is returned as raw text, and each call sends a fresh random GUID.
        /// </summary>
        public async Task<string> GetAppVerificationToken()
        {
            var request = new HashedRequest().Payload(new GetAppVerificationTokenRequest { guid = Guid.NewGuid().ToString() });
            var response = await RequestServer(Uris.AppVerificationToken, request);
            var responseString = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                //Enable Tls, Tls11 and Tls12 and expect100continue for the https request
                ServicePointManager.Expect100Continue = true;
                // Allows TLS 1.0, 1.1 and 1.2, while the other retries allow only TLS 1.2.
                // Whichever method ran last decides the process-wide setting.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                response = await RequestServer(Uris.AppVerificationToken, request);

                // Reread before the status check so that the returned string always comes from the
                // retried response.
                responseString = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                    throw new HttpException((int) response.StatusCode, "");
            }

            return responseString;
        }

        public async Task<bool> PingNewServer()
        {
            try
            {
                // An empty HashedRequest with no payload is enough for the ping.
                var request = new HashedRequest();
                var response = await RequestServer(Uris.PingURI, request);
                var responseString = await response.Content.ReadAsStringAsync();

                // Bundles status, content, headers and body into one object so a single DeepDump
                // call logs them all.
                var errorDetails = new { response.StatusCode, response.Content, response.Headers, responseString };

                if (!response.IsSuccessStatusCode)
                {
                    Logger.Error("Error trying to ping new server", errorDetails.DeepDump());

                    //Force Tls12 and expect100continue for the https request
                    ServicePointManager.Expect100Continue = true;
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    // Retries with the same request object; only the process-wide protocol
                    // settings differ from the first attempt.
                    response = await RequestServer(Uris.PingURI, request);

                    if (!response.IsSuccessStatusCode)
                    {
                        Logger.Error("Error trying to ping new server the second time", response.DeepDump());
                        return false;
                    }

                    Logger.Information("ping new server fixed after using expect1200 conitnue and tls.12");

                    return true;
                }


                return true;
            }
            catch (Exception e)
            {
                Logger.Error(
                    "Problem pinging new server, probably firewall or antivirus blocking the app from any internet access or hitting the backend endpoint.",
                    e);
            }

            // Reached after any exception, such as a connection failure, so the ping reports false
            // instead of throwing.
            return false;
        }

        /// <summary>
        /// Makes a single attempt with no TLS retry. Only status 200 returns true; 204 returns
        /// false silently, while any other status or an exception is logged before returning false.
        /// </summary>
        public async Task<bool> PingOldServer()
        {
            try
            {
                var response = await RequestServer(Uris.PingOldServerURI, new HashedRequest());


                if (response.IsSuccessStatusCode && response.StatusCode == HttpStatusCode.OK)
                    return true;

                if (response.StatusCode != HttpStatusCode.NoContent)
                    Logger.Error(
                        "Ping on backup server returned a response that is not 200 nor 204.\n\nResponse:\n\n {0}", response.DeepDump());
            }
            catch (Exception e)
            {
                Logger.Error("Couldnt not ping old server, possibly firewall or antivirus limiting connection", e);
            }

            return false;
        }

        /// <summary>
        /// Runs synchronously despite the callbacks. onCompleted is invoked exactly once from
        /// finally, whether the downloads succeed or fail.
        /// </summary>
        public void Download(DownloadUpdatesData data, Action<int, string> onProgress = null,
            Action<DownloadResult> onCompleted = null)
        {
            var downloadResult = new DownloadResult();
            try
            {
                CreateTemporaryDirectory();
                // Hooked before any download starts so progress for the first file reaches the
                // callback.
                HookDownloadProgress(onProgress);
                
                var updates = CreateDownloadInfo(data);

                Logger.Information("Plugins that will be updated/downloaded:\n\n{0}", string.Join("\n", updates.Select(x => x.Filename).ToList()));

                // Files are downloaded one after another. A null result throws, which stops the
                // remaining downloads while keeping the entries already added to downloadResult.
                updates.ForEach(update =>
                {
                    var file = _downloader.Download(update);
                    // For plugin entries update.Path is the temporary folder, so files land there
                    // first; InstallDir is the final destination.
                    var path = Path.Combine(update.Path, update.Filename);
                    var dir = Path.GetDirectoryName(path);

                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);

                    if (file != null)
                    {
                        File.WriteAllBytes(path, file);

                        downloadResult.Add(new InstallInfo
                        {
                            TargetDir = update.InstallDir,
                            IsExtraction = update.Filename.ToLowerInvariant().EndsWith(".zip"),
                            SourceFilePath = path,
                            IsSoftwareVersion = update.IsSoftwareVersion
                        });
                    }
                    else
                        throw new Exception("Download Failed");

                });
            }
            catch (Exception e)
            {
                // The exception is recorded on the result, not rethrown, so callers must check
                // Error in onCompleted.
                downloadResult.Error = e;
            }
            finally
            {
                onCompleted?.Invoke(downloadResult);
            }
        }

        private void HookDownloadProgress(Action<int, string> onProgress)
        {
            _progressSubscription?.Dispose();
            _progressSubscription = _downloader.WhenProgressChange.Subscribe(Observer.Create<DownloadProgress>(progress =>
            {
                // Progress values of zero or below are not forwarded to the callback.
                if (progress.Progress > 0)
                    onProgress?.Invoke(Convert.ToInt32(progress.Progress), progress.Filename);
            }));
        }

        private List<DownloadInfo> CreateDownloadInfo(DownloadUpdatesData data)
        {
            var updates = new List<DownloadInfo>();

            // The installer is added first, so it downloads before any plugin files. It installs
            // directly into the app location with a trailing backslash.
            if (data.IsAppOutdated)
            {
                var installer = data.SoftwareInfo;
                installer.InstallDir = data.AppInstallLocation + "\\";
                installer.Uri = new Uri(data.Url);

                updates.Add(installer);
            }

            if (data.OutdatedFolders != null)
            {
                data.OutdatedFolders.ForEach(outdatedBucketObject =>
                {
                    outdatedBucketObject.OutdatedObjects.ForEach(obj =>
                    {
                        // Adds one entry per outdated object. With location "C:\App", directory
                        // name "Plugins" and folder "Audio", InstallDir becomes
                        // "C:\App\Plugins\Audio".
                        updates.Add(new DownloadInfo
                        {
                            Filename = obj.Name,
                            Path = Paths.TemporaryAppFilesPath ?? "",
                            Uri = new Uri(obj.Link),
                            InstallDir = data.AppInstallLocation + "\\" + Paths.AppInstallationDirectoryName + "\\" +
                                         outdatedBucketObject.Bucket.LocalFolderName
                        });
                    });
                });
            }


            return updates;
        }

        private void CreateTemporaryDirectory()
        {
            try
            {
                _windowsPlatformService.CreateDirectory(Paths.TemporaryAppFilesPath);
            }
            catch
            {
                // Any failure from the platform service is replaced by this generic exception, and
                // the original exception is not carried along.
                throw new Exception("Could not create temp directory.");
            }
        }
    }
}
