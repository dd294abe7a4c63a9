// Stand-in for the S3Repository library (not served): where the bucket is and how to reach it. A service
// URL, when given, is used in place of the region's S3 address (an S3-compatible server such as s3rver).
using Amazon;

namespace S3Repository.Configuration
{
    public class S3ConfigurationObject
    {
        public S3ConfigurationObject(string accessKey, string secretKey, string bucketName, RegionEndpoint region, int linkExpirationMinutes, string serviceUrl = null)
        {
            AccessKey = accessKey;
            SecretKey = secretKey;
            BucketName = bucketName;
            Region = region;
            LinkExpirationMinutes = linkExpirationMinutes;
            ServiceUrl = serviceUrl;
        }

        public string AccessKey { get; }
        public string SecretKey { get; }
        public string BucketName { get; }
        public RegionEndpoint Region { get; }
        public int LinkExpirationMinutes { get; }
        public string ServiceUrl { get; }
    }
}
