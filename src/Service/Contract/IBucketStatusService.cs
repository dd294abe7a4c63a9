/*
 * Contract for listing S3 folders to download, per user group or for a first download, and for
 * adding a folder's registry entry.
 */
using S3Repository.Model;
using System.Collections.Generic;

namespace ObleBex.Service.Contract
{
    public interface IBucketStatusService
    {
        List<S3OutdatedFolder> GetS3FoldersWithUpdatesNeeded(string userGroup);
        List<S3OutdatedFolder> GetAllS3FoldersForFirstDownload();
        void AddRegistryEntryIfNeeded(S3Folder bucket);
    }
}
