/*
 * Request envelope whose Payload method stores an encrypted JSON form of any object and returns a
 * copy of the struct.
 */
using System;

namespace ObleBex.Http{
	[Serializable]
	public struct HashedRequest
	{
		public string privateKey => "<PRIVATE_KEY>";

		public string token { get; set; }
		public string payload { get; set; }

		public HashedRequest Payload(object arg)
		{
			payload = BodyEncryption.Encrypt(arg);
			return this;
		}
	}
}
