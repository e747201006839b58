/*
 * Implements Encryptor with Rijndael under a fixed UTF-8 key. Encrypt turns UTF-8 text into Base64
 * ciphertext, and Decrypt reverses it with the same key, mode and padding.
 */
using System;
using System.Security.Cryptography;
using System.Text;


	public class EncryptorImpl : Encryptor {
		private byte[] keyArray = Encoding.UTF8.GetBytes("PLACEHOLDER_KEY_32_BYTES_LONG___");
		public string Encrypt(string toEncrypt)
		{
			byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);


			RijndaelManaged rDel = new RijndaelManaged ();
			rDel.Key = keyArray;
			// ECB takes no IV, so the key, mode and padding set here are all that Decrypt needs to
			// reverse Encrypt.
			rDel.Mode = CipherMode.ECB;
			rDel.Padding = PaddingMode.PKCS7;
			ICryptoTransform cTransform = rDel.CreateEncryptor();
			byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);


			return Convert.ToBase64String(resultArray, 0, resultArray.Length);
		}

		public string Decrypt(string toDecrypt)
		{
			// Throws FormatException if the input is not valid Base64.
			byte[] toDecryptArray = Convert.FromBase64String(toDecrypt);


			RijndaelManaged rDel = new RijndaelManaged ();
			rDel.Key = keyArray;
			rDel.Mode = CipherMode.ECB;
			rDel.Padding = PaddingMode.PKCS7;
			ICryptoTransform cTransform = rDel.CreateDecryptor();
			byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);


			return Encoding.UTF8.GetString(resultArray);
		}
	}
