/// <summary>
/// Encryptor whose Encrypt and Decrypt both return their input unchanged.
/// </summary>
public class PassThroughtEncryptor : Encryptor {
		public string Encrypt(string plainText){return plainText;}
		public string Decrypt(string cipherText){return cipherText;}
	}
