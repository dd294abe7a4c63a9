/*
 * Data carrier that pairs a key string with a device report for a request.
 */
using DeviceIdentifierAPI.Models;
using System;

namespace ObleBex.Http{
	[Serializable]
	public struct ConnectionGroupRequest
	{
		public string privateKey { get; set; }
		public DeviceReport deviceReport { get; set; }
	}
}
