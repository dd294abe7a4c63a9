/*
 * Turns any object into a Base64 string by serializing it to JSON, encoding it as UTF-8 and
 * encrypting it with Triple DES, and Decrypt reverses these steps. Both directions build the
 * cipher with the same key, mode and padding, so Encrypt output round-trips through Decrypt.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace ObleBex.Http{
	public class BodyEncryption
	{
		private static string key = "<ENCRYPTION_KEY>";

		public static string Encrypt(object body)
		{
			var serializeObject = JsonConvert.SerializeObject(body);
			var inputByteArray = Encoding.UTF8.GetBytes(serializeObject);
			// Setting Key throws unless the key string encodes to 16 or 24 UTF-8 bytes.
			var tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider {
				Key = Encoding.UTF8.GetBytes(key),
				Mode = CipherMode.ECB,
				Padding = PaddingMode.PKCS7
			};
			var resultArray = tripleDESCryptoServiceProvider.CreateEncryptor().TransformFinalBlock(
				inputByteArray, 0, inputByteArray.Length);
			tripleDESCryptoServiceProvider.Clear();
			return Convert.ToBase64String(resultArray, 0, resultArray.Length);
		}

		public static string Decrypt(string body)
		{
			// Non-Base64 input throws FormatException; a wrong key or damaged data usually fails
			// the PKCS7 padding check with a CryptographicException.
			var inputByteArray = Convert.FromBase64String(body);
			var tripleDESCryptoServiceProvider = new TripleDESCryptoServiceProvider {
				Key = Encoding.UTF8.GetBytes(key),
				Mode = CipherMode.ECB,
				Padding = PaddingMode.PKCS7
			};
			var resultArray = tripleDESCryptoServiceProvider.CreateDecryptor().TransformFinalBlock(
				inputByteArray, 0, inputByteArray.Length);
			tripleDESCryptoServiceProvider.Clear();
			return Encoding.UTF8.GetString(resultArray);
		}
	}
}
