// Stand-in for the DeviceIdentifierAPI library (not served): a report that identifies this machine,
// made with the DeviceId package.
using DeviceId;
using DeviceIdentifierAPI.Models;
using System;

namespace DeviceIdentifierAPI
{
    public class DeviceIdentifier
    {
        public DeviceReport GetDeviceReport()
        {
            return new DeviceReport
            {
                DeviceId = new DeviceIdBuilder().AddMachineName().AddUserName().AddOsVersion().AddMacAddress(true, true).ToString(),
                MachineName = Environment.MachineName,
                UserName = Environment.UserName,
                OsVersion = Environment.OSVersion.VersionString
            };
        }
    }
}
