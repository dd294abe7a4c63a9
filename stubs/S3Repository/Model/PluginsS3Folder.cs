// Stand-in for the S3Repository library (not served): the stable plugins, installed in the app's Plugins
// folder, recorded under PluginsPath (the installer's Paths.PluginsFolder and RegistryKeys.PLUGINS_PATH).
namespace S3Repository.Model
{
    public class PluginsS3Folder : S3Folder
    {
        public override string StorageFolderName => "Plugins";
        public override string LocalFolderName => "Plugins";
        public override string RegistryKeyName => "PluginsPath";
    }
}
