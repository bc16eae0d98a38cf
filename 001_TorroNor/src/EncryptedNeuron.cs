using System;
using System.Xml.Schema;
using System.IO;
using System.Security.Cryptography;
using TorroNor;

/// <summary>
/// Holds its data only as AES ciphertext under a key and IV generated for this instance. They are
/// never stored, so the ciphertext can only be read back through this same object.
/// </summary>
public class EncryptedNeuron : Neuron {
	RijndaelManaged rijndael;
	byte[] encrypted;

	public EncryptedNeuron(Neuron parent, CreationParameters parameters) : base(parent, parameters) {
		rijndael = new RijndaelManaged();
		string initString = "<Neuron><Neuron name=\"data\" value=\"\" /></Neuron>";
		merge(initString);
		encrypted = encryptStringToBytes_AES(getNeuron("data").getValue().getText(),rijndael.Key, rijndael.IV);
		// Blanks the plain text once it is encrypted, so the value is not left readable in the
		// tree.
		getNeuron("data").getValue().setText(string.Empty);
		getNeuron("data").message("<Neuron name=\"setAlive\" alive=\"false\" />");
	}

	/// <summary>
	/// getData answers by merging a data child holding the decrypted text into resultItem.
	/// </summary>
	public override void onMessage(Neuron messageItem, Neuron resultItem) {
		base.onMessage(messageItem, resultItem);
		if(messageItem.getName() == "setData") {
			encrypted = encryptStringToBytes_AES(messageItem.getChild("data").getValue().getText(),rijndael.Key, rijndael.IV);
		} else if(messageItem.getName() == "getData") {
			resultItem.merge("<Neuron><Neuron name=\"data\" value=\"" + System.Security.SecurityElement.Escape(decryptStringFromBytes_AES(encrypted, rijndael.Key, rijndael.IV)) + "\" /></Neuron>");
		}
	}

	public void setData(String data) {
		encrypted = encryptStringToBytes_AES(data, rijndael.Key, rijndael.IV);
	}

	public string getData() {
		return decryptStringFromBytes_AES(encrypted, rijndael.Key, rijndael.IV);
	}

	/// <summary>
	/// Null plaintext throws. The output is the text's UTF-8 bytes padded up to whole 16-byte
	/// blocks, always adding padding: 0 or 5 bytes give 16, 16 bytes give 32.
	/// </summary>
	static byte[] encryptStringToBytes_AES(string plainText, byte[] Key, byte[] IV) {
		// Check arguments.
		if (plainText == null) {
			throw new ArgumentNullException("plainText");
		}
		if (Key == null || Key.Length <= 0) {
			throw new ArgumentNullException("Key");
		}
		if (IV == null || IV.Length <= 0) {
			throw new ArgumentNullException("Key");
		}
		byte[] encrypted;
		
		// Create an RijndaelManaged object
		// with the specified key and IV.
		MemoryStream msEncrypt = null;
		CryptoStream csEncrypt = null;
		StreamWriter swEncrypt = null;
		RijndaelManaged rijAlg = null;
		try {
			rijAlg = new RijndaelManaged();
			rijAlg.Key = Key;
			rijAlg.IV = IV;

			// Create an encryptor to perform the stream transform.
			ICryptoTransform encryptor = rijAlg.CreateEncryptor(rijAlg.Key, rijAlg.IV);

			// Create the streams used for encryption.
			msEncrypt = new MemoryStream();
			csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
			swEncrypt = new StreamWriter(csEncrypt);
			
			//Write all data to the stream.
			swEncrypt.Write(plainText);
		} finally {
			// Clean things up.
			
			// Close the streams.
			if (swEncrypt != null) swEncrypt.Close();
			// The writer is closed first so its buffered text reaches the CryptoStream; closing
			// that writes the final padded block. MemoryStream.ToArray still works after Close, so
			// the bytes are read afterwards.
			if (csEncrypt != null) csEncrypt.Close();
			if (msEncrypt != null) msEncrypt.Close();
			
			// Clear the RijndaelManaged object.
			if (rijAlg != null) rijAlg.Clear();
		}
		// Return the encrypted bytes from the memory stream.
		encrypted = msEncrypt.ToArray();
		return encrypted;
	}

	/// <summary>
	/// Must be given the same key and IV that produced cipherText; null or empty cipherText throws.
	/// </summary>
	static string decryptStringFromBytes_AES(byte[] cipherText, byte[] Key, byte[] IV) {
		// Check arguments.
		if (cipherText == null || cipherText.Length <= 0) {
			throw new ArgumentNullException("cipherText");
		}
		if (Key == null || Key.Length <= 0) {
			throw new ArgumentNullException("Key");
		}
		if (IV == null || IV.Length <= 0) {
			throw new ArgumentNullException("Key");
		}		

		// Declare the streams used
		// to decrypt to a string.
		MemoryStream msDecrypt = null;
		CryptoStream csDecrypt = null;
		StreamReader srDecrypt = null;
		
		// Declare the RijndaelManaged object
		// used to decrypt the data.
		RijndaelManaged rijAlg = null;

		// Store the decrypted text..
		string plaintext = null;
		try {
			rijAlg = new RijndaelManaged();
			rijAlg.Key = Key;
			rijAlg.IV = IV;
			
			// Create a decrytor to perform the stream transform.
			ICryptoTransform decryptor = rijAlg.CreateDecryptor(rijAlg.Key, rijAlg.IV);

			// Create the streams used for decryption.
			msDecrypt = new MemoryStream(cipherText);
			csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);
			srDecrypt = new StreamReader(csDecrypt);
			
			// Read the decrypted bytes from the decrypting stream
			// and place them in a string.
			plaintext = srDecrypt.ReadToEnd();
		} finally {
			// Clean things up.
			
			// Close the streams.
			if (srDecrypt != null) srDecrypt.Close();
			if (csDecrypt != null) csDecrypt.Close();
			if (msDecrypt != null) msDecrypt.Close();
			
			// Clear the RijndaelManaged object.
			if (rijAlg != null) rijAlg.Clear();
		}
		return plaintext;
	}
}
