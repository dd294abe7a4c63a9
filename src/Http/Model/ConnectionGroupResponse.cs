/*
 * Data carrier for a download address, a numeric version and a group name.
 */
using System;

namespace ObleBex.Http{
	[Serializable]
	public struct ConnectionGroupResponse
	{
		public string url { get; set; }
		public int version { get; set; }
		public string group { get; set; }
	}
}
