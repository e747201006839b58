/// <summary>
/// Turns the save text into what is written to the file, and back.
/// </summary>
public interface Encryptor
{
	string Encrypt(string toEncrypt);
	string Decrypt(string toDecrypt);
}
