using ObleBex.Global;
using S3Repository.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObleBex.Screens.DownloadUpdates
{
    public class DownloadUpdatesData
    {
        /// <summary>
        /// Entire exe file download link
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// The version of the software to be downloaded
        /// </summary>
        public int Version { get; set; }
        /// <summary>
        /// The group of the software to be downloaded
        /// </summary>
        public string Group { get; set; }
        /// <summary>
        /// All the S3 bucket folders that need to be downloaded
        /// </summary>
        public List<S3OutdatedFolder> OutdatedFolders { get; set; }
        /// <summary>
        /// Whether or not the Dalnolin software is outdated
        /// </summary>
        public bool IsAppOutdated { get; set; }
        /// <summary>
        /// The Windows Registry install location where Dalnolin is to be installed
        /// </summary>
        public string AppInstallLocation { get; set; }
        /// <summary>
        /// If there is a download pending
        /// </summary>
        public bool AnyDownloadPending
        {
            get
            {
                // This relies on OutdatedFolders being non-null, which the constructor ensures
                // unless the setter later assigns null.
                return IsAppOutdated || OutdatedFolders.Any();
            }
        }
        /// <summary>
        /// The folder and file of the Dalnolin executable file to download and save to the temporary app files folder
        /// </summary>
        public DownloadInfo SoftwareInfo
        {
            get 
            {
                if(IsAppOutdated) 
                {
                    return new DownloadInfo 
                    {
                        Filename = GetFilename(),
                        Path = Paths.TemporaryAppFilesPath ?? "",
                        IsSoftwareVersion = true
                    };
                }

                // Null when the app is current, so callers must check it before use.
                return null;
            }
        }

        /// <summary>
        /// Gets the exe filename from the download link URL
        /// </summary>
        /// <returns></returns>
        private string GetFilename() 
        {
            return new Uri(Url).PathAndQuery.Substring(1);
        }

        public DownloadUpdatesData() 
        {
            // Starts empty so AnyDownloadPending can call Any() without a null check.
            OutdatedFolders = new List<S3OutdatedFolder>();
        }
    }
}
