/*
 * Holds three settable values: a Url string, an integer Version and a Group string.
 */
using System;

namespace ObleBex.Screens.Download
{
    public class DownloadData
    {
        public string Url { get; set; }
        public int Version { get; set; }
        public string Group { get; set; }
    }
}
