/*
 * Contract for work with the servers: version and token lookups, checks of whether each server
 * answers, and a download that reports through optional progress and completion callbacks.
 */
using ObleBex.Screens.DownloadUpdates;
using System;
using System.Threading.Tasks;

namespace ObleBex.Service.Contract
{
    public interface IApiDataService
    {
        Task<(string url, int version, string group)> GetAppVersion();
        Task<string> GetAppVerificationToken();
        Task<bool> PingNewServer();
        Task<bool> PingOldServer();
        void Download(DownloadUpdatesData data, Action<int, string> onProgress = null, Action<DownloadResult> onCompleted = null);
    }
}
