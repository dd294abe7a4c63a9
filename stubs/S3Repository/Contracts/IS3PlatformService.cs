// Stand-in for the S3Repository library (not served): the bucket as the installer reads it.
using S3Repository.Model;
using System.Collections.Generic;

namespace S3Repository.Contracts
{
    public interface IS3PlatformService
    {
        void Bootstrap();
        List<S3ObjectBasicInformation> ListObjectsInFolder(string folderName);
    }
}
