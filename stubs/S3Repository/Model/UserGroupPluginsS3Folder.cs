// Stand-in for the S3Repository library (not served): the plugins of one user group, in a bucket folder of
// their own, installed where the stable plugins are.
namespace S3Repository.Model
{
    public class UserGroupPluginsS3Folder : PluginsS3Folder
    {
        private readonly string _userGroup;

        public UserGroupPluginsS3Folder(string userGroup)
        {
            _userGroup = userGroup;
        }

        public override string StorageFolderName => "Plugins" + _userGroup;
    }
}
