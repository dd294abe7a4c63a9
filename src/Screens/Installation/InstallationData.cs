/*
 * Groups a download result with its file name, integer version and group for the installation
 * screen.
 */
using ObleBex.Screens.DownloadUpdates;
using System;

namespace ObleBex.Screens.Installation
{
	public class InstallationData
	{
		public DownloadResult DownloadResult { get; set; }
		public string DownloadFileName { get; set; }
		public int Version { get; set; }
		public string Group { get; set; }
	}
}
