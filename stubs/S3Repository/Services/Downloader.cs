// Stand-in for the S3Repository library (not served): downloads a file to bytes, reporting its progress.
using S3Repository.Model;
using System;
using System.IO;
using System.Net;
using System.Reactive.Subjects;

namespace S3Repository.Services
{
    public class Downloader
    {
        private readonly Subject<DownloadProgress> _progress = new Subject<DownloadProgress>();

        public IObservable<DownloadProgress> WhenProgressChange => _progress;

        /// <returns>The file's bytes, or null when the download failed</returns>
        public byte[] Download(DownloadInfo info)
        {
            try
            {
                using (var response = WebRequest.Create(info.Uri).GetResponse())
                using (var stream = response.GetResponseStream())
                using (var memory = new MemoryStream())
                {
                    var buffer = new byte[81920];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        memory.Write(buffer, 0, read);
                        if (response.ContentLength > 0)
                        {
                            _progress.OnNext(new DownloadProgress { Progress = memory.Length * 100.0 / response.ContentLength, Filename = info.Filename });
                        }
                    }
                    return memory.ToArray();
                }
            }
            catch (WebException)
            {
                return null;
            }
        }
    }
}
