/*
 * Data carrier that holds a single identifier string sent in a request.
 */
using System;

namespace ObleBex.Http{
	[Serializable]
	public struct GetAppVerificationTokenRequest
	{
		public string guid { get; set; }
	}
}
