// Stand-in for the DeviceIdentifierAPI library (not served): what identifies a machine to the backend.
using System;

namespace DeviceIdentifierAPI.Models
{
    [Serializable]
    public class DeviceReport
    {
        public string DeviceId { get; set; }
        public string MachineName { get; set; }
        public string UserName { get; set; }
        public string OsVersion { get; set; }
    }
}
