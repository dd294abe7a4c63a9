// Stand-in for the S3Repository library (not served): the objects of a bucket folder that are to be downloaded.
using System.Collections.Generic;

namespace S3Repository.Model
{
    public class S3OutdatedFolder
    {
        public S3OutdatedFolder(S3Folder bucket)
        {
            Bucket = bucket;
        }

        public S3Folder Bucket { get; }
        public List<S3ObjectBasicInformation> OutdatedObjects { get; set; } = new List<S3ObjectBasicInformation>();
    }
}
