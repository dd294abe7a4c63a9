// Stand-in for the S3Repository library (not served): lists a folder of the bucket through AWSSDK.S3,
// with a link for each object that downloads it for the configured minutes.
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using S3Repository.Configuration;
using S3Repository.Contracts;
using S3Repository.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace S3Repository.Services
{
    public class S3PlatformService : IS3PlatformService
    {
        private readonly S3ConfigurationObject _configuration;
        private AmazonS3Client _client;

        public S3PlatformService(S3ConfigurationObject configuration)
        {
            _configuration = configuration;
        }

        public bool Initialized => _client != null;

        public void Bootstrap()
        {
            var config = new AmazonS3Config { RegionEndpoint = _configuration.Region };
            if (!string.IsNullOrEmpty(_configuration.ServiceUrl))
            {
                config.ServiceURL = _configuration.ServiceUrl;
                config.ForcePathStyle = true;
            }
            _client = new AmazonS3Client(new BasicAWSCredentials(_configuration.AccessKey, _configuration.SecretKey), config);
        }

        public List<S3ObjectBasicInformation> ListObjectsInFolder(string folderName)
        {
            var objects = new List<S3ObjectBasicInformation>();
            var request = new ListObjectsV2Request { BucketName = _configuration.BucketName, Prefix = folderName + "/" };
            ListObjectsV2Response response;
            do
            {
                response = _client.ListObjectsV2(request);
                objects.AddRange((response.S3Objects ?? new List<S3Object>()).Where(o => !o.Key.EndsWith("/")).Select(o => new S3ObjectBasicInformation
                {
                    Name = o.Key,
                    Size = o.Size ?? 0,
                    ModificationDate = o.LastModified?.ToUniversalTime() ?? DateTime.MinValue,
                    Link = _client.GetPreSignedURL(new GetPreSignedUrlRequest
                    {
                        BucketName = _configuration.BucketName,
                        Key = o.Key,
                        Expires = DateTime.UtcNow.AddMinutes(_configuration.LinkExpirationMinutes),
                        Protocol = (_configuration.ServiceUrl ?? "").StartsWith("http:") ? Protocol.HTTP : Protocol.HTTPS
                    })
                }));
                request.ContinuationToken = response.NextContinuationToken;
            } while (response.IsTruncated == true);
            return objects;
        }
    }
}
