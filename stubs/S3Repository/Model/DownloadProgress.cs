// Stand-in for the S3Repository library (not served): how far the download of a file is, in percent.
namespace S3Repository.Model
{
    public class DownloadProgress
    {
        public double Progress { get; set; }
        public string Filename { get; set; }
    }
}
