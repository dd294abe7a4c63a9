/*
 * Response envelope whose Unhash decrypts the payload string and deserializes the resulting JSON
 * into T.
 */
using Newtonsoft.Json;
using System;

namespace ObleBex.Http{
	[Serializable]
	public struct HashedResponse<T>
	{
		public string payload { get; set; }

		public T Unhash()
		{
			var jsonString = BodyEncryption.Decrypt(payload);
			return JsonConvert.DeserializeObject<T>(jsonString);
		}
	}
}
