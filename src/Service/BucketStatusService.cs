/*
 * Works out which files in S3 storage folders differ from the local copies, so callers know what
 * to download. GetS3FoldersWithUpdatesNeeded and GetAllS3FoldersForFirstDownload each rebuild the
 * shared PublishedS3Folders list and then list every folder's objects through the S3 platform
 * service. Local copies are found through per-folder directory paths stored in the registry via
 * IAppRegistryService. A file counts as outdated when it is missing locally, has an older UTC
 * write time than the S3 object, or has a different size. The S3 service is created lazily and
 * bootstrapped by InitializeS3IfNeeded, which the constructor and most public methods call first.
 */
using S3Repository.Configuration;
using S3Repository.Contracts;
using S3Repository.Model;
using S3Repository.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ObleBex.Service.Contract;
using Dalnolin.Log;
using System.Windows;

namespace ObleBex.Service
{
    public class BucketStatusService : IBucketStatusService
    {

        #region fields

        /// <summary>
        /// Stays null until InitializeS3IfNeeded assigns it on the first call.
        /// </summary>
        private IS3PlatformService _s3PlatformService;
        private IAppRegistryService _appRegistryService;
        private readonly IInstallationStatusService _installStatus;
        /// <summary>
        /// Backs PublishedS3Folders and is cleared and refilled by each listing method, so it holds
        /// only the folders of the latest call.
        /// </summary>
        readonly private List<S3Folder> _bucketList;
        
        #endregion


        #region constructor

        /// <summary>
        /// InitializeS3IfNeeded runs during construction. A bootstrap failure at this point is only
        /// logged, so the object is still created.
        /// </summary>
        public BucketStatusService(IAppRegistryService appRegistryService, IInstallationStatusService installStatus)
        {
            _appRegistryService = appRegistryService;
            _installStatus = installStatus;
            InitializeS3IfNeeded();
            _bucketList = new List<S3Folder>();
        }

        #endregion

        #region properties
        /// <summary>
        /// Returns the live list itself, so callers holding it see it change on the next listing
        /// call.
        /// </summary>
        public List<S3Folder> PublishedS3Folders { get => _bucketList; }

        #endregion
        /// <summary>
        /// Chooses one storage folder from userGroup. Null, empty, or exactly "Stable"
        /// (case-sensitive) selects the plain plugins folder; any other value selects a user-group
        /// folder for that group. Folders with no outdated objects are dropped, so an up-to-date
        /// install returns an empty list.
        /// </summary>
        public List<S3OutdatedFolder> GetS3FoldersWithUpdatesNeeded(string userGroup)
        {
            InitializeS3IfNeeded();
            List<S3OutdatedFolder> outdatedFolders = new List<S3OutdatedFolder>();
            PublishedS3Folders.Clear();
            if (!string.IsNullOrEmpty(userGroup))
            {
                if (userGroup == "Stable")
                {
                    PublishedS3Folders.Add(new PluginsS3Folder());
                }
                else
                {
                    PublishedS3Folders.Add(new UserGroupPluginsS3Folder(userGroup));
                }
            }
            else
            {
                PublishedS3Folders.Add(new PluginsS3Folder());
            }
            PublishedS3Folders.ForEach(s3Folder =>
            {
                S3OutdatedFolder commonAndUserSpecificFilesOutdatedFolder = GetFilesThatNeedToBeUpdated(s3Folder);
                S3OutdatedFolder privateUserSpecificfilesOutdatedFolder = GetRemainingFilesFromStable(s3Folder);
                // When both results are non-empty, the remaining stable files are added before the
                // folder's own files, so callers receive them first.
                if (privateUserSpecificfilesOutdatedFolder.OutdatedObjects.Count > 0)
                {
                    outdatedFolders.Add(privateUserSpecificfilesOutdatedFolder);
                }
                if (commonAndUserSpecificFilesOutdatedFolder.OutdatedObjects.Count > 0)
                {
                    outdatedFolders.Add(commonAndUserSpecificFilesOutdatedFolder);
                }
            });
            return outdatedFolders;
        }

        public bool IsAppInstallationFolderComplete()
        { 
            InitializeS3IfNeeded();
            return false;
        }

        /// <summary>
        /// Ignores local state and reports every object in the plugins folder as outdated, so that
        /// everything is downloaded.
        /// </summary>
        public List<S3OutdatedFolder> GetAllS3FoldersForFirstDownload()
        {
            InitializeS3IfNeeded();
             try
            {
                var outdatedS3Folders = new List<S3OutdatedFolder>();
               PublishedS3Folders.Clear();
               PublishedS3Folders.Add(new PluginsS3Folder());
               PublishedS3Folders.ForEach(bucket =>
                {
                    S3OutdatedFolder newOutDatedFolder = new S3OutdatedFolder(bucket);
                    List<S3ObjectBasicInformation> objectsInBucket = _s3PlatformService.ListObjectsInFolder(bucket.StorageFolderName);
                    newOutDatedFolder.OutdatedObjects = objectsInBucket;
                    outdatedS3Folders.Add(newOutDatedFolder);
                });
              return outdatedS3Folders;
            }
            catch (Exception e)
            {
                Logger.Error("Error getting bucket files to be downlaoded in clean install.", e);
                throw e;
            }
        }

        /// <summary>
        /// Lists the folder's current objects in S3 and passes them to GetOutdatedFiles for
        /// comparison with the local directory.
        /// </summary>
        private S3OutdatedFolder GetFilesThatNeedToBeUpdated(S3Folder s3Folder)
        {
            InitializeS3IfNeeded();
            try
            {
                List<S3ObjectBasicInformation> objectsInS3 = _s3PlatformService.ListObjectsInFolder(s3Folder.StorageFolderName);
                return GetOutdatedFiles(s3Folder, objectsInS3);
            }
            catch (Exception e)
            {
                Logger.Error("Error in bucketstatusservice.GetFilesThatNeedToBeUpdated", e);
                throw e;
            }
        }

        /// <summary>
        /// For any folder that is not a user-group folder, this returns an empty result tied to the
        /// stable folder. For a user-group folder, the remaining stable objects are checked against
        /// the user-group folder's local directory and reported under that folder.
        /// </summary>
        public S3OutdatedFolder GetRemainingFilesFromStable(S3Folder s3Folder)
        {
            InitializeS3IfNeeded();
            PluginsS3Folder stableBucket = new PluginsS3Folder();
            S3OutdatedFolder outdatedObjects = new S3OutdatedFolder(stableBucket);
            try
            {
                if  (s3Folder is UserGroupPluginsS3Folder)
                {
                    List<S3ObjectBasicInformation> s3UserGroupObjects = _s3PlatformService.ListObjectsInFolder(s3Folder.StorageFolderName);
                    List<S3ObjectBasicInformation> s3StableObjects = _s3PlatformService.ListObjectsInFolder(stableBucket.StorageFolderName);
                    // Except keeps the stable objects that are absent from the group listing,
                    // using S3ObjectBasicInformation equality, and also drops duplicates. For
                    // example, stable {a, b, c} and group {b} leave {a, c}.
                    var remainingObjects = s3StableObjects.Except(s3UserGroupObjects);
                    return GetOutdatedFiles(s3Folder, remainingObjects.ToList());
                }
                return outdatedObjects;
            }
            catch (Exception e)
            {
                Logger.Error("Error in bucketstatusservice.GetRemainingFilesFromStable", e);
                throw e;
            }
        }


        #region helper_methods
        /// <summary>
        /// When the registry path is unset or its directory does not exist, every object in
        /// objectsInS3 is reported as outdated, and the caller's list instance is reused as the
        /// result.
        /// </summary>
        private S3OutdatedFolder GetOutdatedFiles(S3Folder s3Folder, List<S3ObjectBasicInformation> objectsInS3)
        {
            S3OutdatedFolder outdatedFolder = new S3OutdatedFolder(s3Folder);
            string localFolderPath;
            if (RegistryPathExists(s3Folder, out localFolderPath))
            {
                string[] filesInLocalBucket = Directory.GetFiles(localFolderPath);
                foreach (var s3Object in objectsInS3)
                {
                    // Everything up to and including the first '/' in the S3 name is dropped
                    // before comparing. For example, plugins/a.dll matches a local a.dll; a name
                    // without '/' gives IndexOf -1 and Substring(0), so the name is kept whole.
                    // Only files directly in the directory are searched, and the match is
                    // case-sensitive.
                    string localFilePath = filesInLocalBucket
                        .FirstOrDefault(x =>
                        Path.GetFileName(x) ==
                        s3Object.Name
                        .Substring(s3Object.Name.IndexOf("/") + 1 ));

                    if (localFilePath != null)
                    {
                        FileInfo localFileInfo = new FileInfo(localFilePath);
                        long localFileSizeInBytes = localFileInfo.Length;
                        // For example, a local file with the same time but 1024 bytes against an
                        // S3 size of 1030 is marked outdated, as is any local file whose UTC write
                        // time is earlier than ModificationDate.
                        if (File.GetLastWriteTime(localFilePath).ToUniversalTime() < s3Object.ModificationDate || localFileSizeInBytes != s3Object.Size)
                        {
                            outdatedFolder.OutdatedObjects.Add(s3Object);
                        }
                    }
                    else
                    {
                        outdatedFolder.OutdatedObjects.Add(s3Object);
                    }
                }
                if (outdatedFolder.OutdatedObjects.Count == 0)
                    Logger.Information("No files need update from " + s3Folder.StorageFolderName + " bucket");
                return outdatedFolder;
            }
            outdatedFolder.OutdatedObjects = objectsInS3;
            return outdatedFolder;
        }
        /// <summary>
        /// Stores the default local path, the app root folder joined with the storage folder name,
        /// under the bucket's registry key. This happens only when no value exists yet, so a path
        /// already stored is kept.
        /// </summary>
        public void AddRegistryEntryIfNeeded(S3Folder bucket)
        {
            string fileLocation = Path.Combine(_installStatus.AppRootFolderLocation(), bucket.StorageFolderName);
            if (_appRegistryService.LocalRegistry(bucket.RegistryKeyName) == null)
                _appRegistryService.AddLocalRegistry(bucket.RegistryKeyName, fileLocation);
        }
        /// <summary>
        /// Sets path to empty first so it is assigned on every return. It returns true only when
        /// the registry value exists and names an existing directory.
        /// </summary>
        private bool RegistryPathExists(S3Folder bucket, out string path)
        {
            object localFileFolderPath = _appRegistryService.LocalRegistry(bucket.RegistryKeyName);
            path = "";
            if (localFileFolderPath == null)
            {
                return false;
            }
            string localFileFolderPathString = localFileFolderPath.ToString();
            if(!Directory.Exists(localFileFolderPathString))
            {
                return false;
            }
            path = localFileFolderPathString;
            return true;
        }
        /// <summary>
        /// Builds the S3 service once from a fixed configuration plus the configured service URL.
        /// After that it only bootstraps the service while it reports not initialized.
        /// </summary>
        private void InitializeS3IfNeeded()
        {
            if (_s3PlatformService == null)
            {
                _s3PlatformService = new S3PlatformService(
                        new S3ConfigurationObject(
                            "YOUR_AWS_ACCESS_KEY",
                            "YOUR_AWS_SECRET_KEY",
                            "jurojin-productive",
                            Endpoints.UsEast2,
                            60,
                            Properties.Settings.Default.S3ServiceURL
                        )
                    );
            }
            // Bootstrap errors are logged and not rethrown, so each later call that reaches this
            // point retries while the service still reports not initialized.
            try
            {
                if(!((S3PlatformService)_s3PlatformService).Initialized)
                _s3PlatformService.Bootstrap();
            }
            catch (Exception e)
            {
                Logger.Error("Error TRying to initialize s3 platform service.", e);
            }
        }
        #endregion
    }
}
