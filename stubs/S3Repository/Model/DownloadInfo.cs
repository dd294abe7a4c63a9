// Stand-in for the S3Repository library (not served): a file to download from Uri into Path/Filename,
// to be installed into InstallDir.
using System;

namespace S3Repository.Model
{
    public class DownloadInfo
    {
        public string Filename { get; set; }
        public string Path { get; set; }
        public Uri Uri { get; set; }
        public string InstallDir { get; set; }
        public bool IsSoftwareVersion { get; set; }
    }
}
