using ObleBex.Screens.InstallUpdates;
using System;
using System.Collections.Generic;

namespace ObleBex.Screens.DownloadUpdates
{
    public class DownloadResult
    {
        /// <summary>
        /// A list of all the applications that have been downloaded and are ready for installation
        /// </summary>
        public List<InstallInfo> InstallInfo { get; set; }
        /// <summary>
        /// If there is an error
        /// </summary>
        public Exception Error { get; set; }
        /// <summary>
        /// Add to the InstallInfo list
        /// </summary>
        /// <param name="info"></param>
        public void Add(InstallInfo info) 
        {
            // The list starts out null and is only created on the first Add, so a result with
            // nothing downloaded keeps InstallInfo null rather than empty.
            if (InstallInfo == null) 
            {
                InstallInfo = new List<InstallInfo>();
            }
            InstallInfo.Add(info);
        }
    }
}
