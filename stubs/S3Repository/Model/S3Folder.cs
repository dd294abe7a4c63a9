// Stand-in for the S3Repository library (not served): a folder of the bucket, the local folder its files
// are installed in (under the app's folder), and the registry value that records that local folder.
namespace S3Repository.Model
{
    public abstract class S3Folder
    {
        public abstract string StorageFolderName { get; }
        public abstract string LocalFolderName { get; }
        public abstract string RegistryKeyName { get; }
    }
}
