// Stand-in for the S3Repository library (not served): the AWS regions the bucket may be in.
using Amazon;

namespace S3Repository.Configuration
{
    public static class Endpoints
    {
        public static readonly RegionEndpoint UsEast2 = RegionEndpoint.USEast2;
    }
}
