using System;
using System.IO;
using System.Security.Cryptography;

namespace SoldeNex.Net.Core.Security
{
	using System.Text;

	public static class SecureString
	{
		/// <summary>
		/// Encrypts specified plain text using Rijndael symmetric key algorithm
		/// and returns a base64-encoded result.
		/// </summary>
		/// <param name="plainText">
		/// Plain text to be encrypted.
		/// </param>
		/// <param name="passPhrase">
		/// Passphrase from which a pseudo-random password will be derived. The
		/// derived password will be used to generate the encryption key.
		/// Passphrase can be any string. In this example we assume that this
		/// passphrase is an ASCII string.
		/// </param>
		/// <param name="saltValue">
		/// Salt value used along with passphrase to generate password. Salt can
		/// be any string. In this example we assume that salt is an ASCII string.
		/// </param>
		/// <param name="hashAlgorithm">
		/// Hash algorithm used to generate password. Allowed values are: "MD5" and
		/// "SHA1". SHA1 hashes are a bit slower, but more secure than MD5 hashes.
		/// </param>
		/// <param name="passwordIterations">
		/// Number of iterations used to generate password. One or two iterations
		/// should be enough.
		/// </param>
		/// <param name="initVector">
		/// Initialization vector (or IV). This value is required to encrypt the
		/// first block of plaintext data. For RijndaelManaged class IV must be 
		/// exactly 16 ASCII characters long.
		/// </param>
		/// <param name="keySize">
		/// Size of encryption key in bits. Allowed values are: 128, 192, and 256. 
		/// Longer keys are more secure than shorter keys.
		/// </param>
		/// <returns>
		/// Base64-formatted result.
		/// </returns>
		public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
		{
			if (plainText == null) return null;

			// convert strings into byte arrays
			// let us assume that strings only contain ASCII codes; if
			// strings include Unicode characters, use Unicode, UTF7, or UTF8
			// encoding
			byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
			byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);
			byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);
    
			// first, we must create a password, from which the key will be 
			// derived; this password will be generated from the specified 
			// passphrase and salt value; the password will be created using
			// the specified hash algorithm; password creation can be done in
			// several iterations
			PasswordDeriveBytes password = new PasswordDeriveBytes(
				passPhrase, 
				saltValueBytes, 
				hashAlgorithm, 
				passwordIterations);
    
			// generate encryption key
			byte[] keyBytes = password.GetBytes(keySize / 8);
    
			// create instance of the RijndaelManaged class
			RijndaelManaged symmetricKey = new RijndaelManaged();
    
			// set the mode for operation of the algorithm
			symmetricKey.Mode = CipherMode.CBC;
    
			// create encryptor object given key and IV vector
			ICryptoTransform encryptor = symmetricKey.CreateEncryptor(
				keyBytes, 
				initVectorBytes);
    
			// define cryptographic stream (always use Write mode for encryption)
			MemoryStream memoryStream = new MemoryStream();
			CryptoStream cryptoStream = new CryptoStream(
				memoryStream,
				encryptor,
				CryptoStreamMode.Write);

			// encrypt plain text and write it to the cryptographic stream
			cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
			
			// write cryptographic stream to encrypted content
			cryptoStream.FlushFinalBlock();

			// close crypto accessors
			byte[] cipherTextBytes = memoryStream.ToArray();
			memoryStream.Close();
			cryptoStream.Close();
    
			// convert encrypted data into base64-encoded string
			string cipherText = Convert.ToBase64String(cipherTextBytes);
    
			// return encrypted string
			return cipherText;
		}

		/// <summary>
		/// Decrypts specified ciphertext using Rijndael symmetric key
		/// algorithm.
		/// </summary>
		/// <param name="cipherText">
		/// Base64-formatted ciphertext value.
		/// </param>
		/// <param name="passPhrase">
		/// Passphrase from which a pseudo-random password will be derived. The
		/// derived password will be used to generate the encryption key.
		/// Passphrase can be any string. In this example we assume that this
		/// passphrase is an ASCII string.
		/// </param>
		/// <param name="saltValue">
		/// Salt value used along with passphrase to generate password. Salt can
		/// be any string. In this example we assume that salt is an ASCII string.
		/// </param>
		/// <param name="hashAlgorithm">
		/// Hash algorithm used to generate password. Allowed values are: "MD5" and
		/// "SHA1". SHA1 hashes are a bit slower, but more secure than MD5 hashes.
		/// </param>
		/// <param name="passwordIterations">
		/// Number of iterations used to generate password. One or two iterations
		/// should be enough.
		/// </param>
		/// <param name="initVector">
		/// Initialization vector (or IV). This value is required to encrypt the
		/// first block of plaintext data. For RijndaelManaged class IV must be
		/// exactly 16 ASCII characters long.
		/// </param>
		/// <param name="keySize">
		/// Size of encryption key in bits. Allowed values are: 128, 192, and 256. 
		/// Longer keys are more secure than shorter keys.
		/// </param>
		/// <returns>
		/// Decrypted string value.
		/// </returns>
		public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
		{
			// handle null
			if (cipherText == null) return null;

			// convert strings defining encryption key characteristics into byte
			// arrays; let us assume that strings only contain ASCII codes;
			// if strings include Unicode characters, use Unicode, UTF7, or UTF8
			// encoding
			byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);
			byte[] saltValueBytes = Encoding.ASCII.GetBytes(saltValue);
    
			// convert our ciphertext into a byte array
			byte[] cipherTextBytes = Convert.FromBase64String(cipherText);
    
			// first, we must create a password, from which the key will be
			// derived; this password will be generated from the specified
			// passphrase and salt value; the password will be created using
			// the specified hash algorithm; password creation can be done in
			// several iterations
			PasswordDeriveBytes password = new PasswordDeriveBytes(
				passPhrase, 
				saltValueBytes, 
				hashAlgorithm, 
				passwordIterations);
    
			// generate encryption key
			byte[] keyBytes = password.GetBytes(keySize / 8);
    
			// create instance of the RijndaelManaged class
			RijndaelManaged symmetricKey = new RijndaelManaged();
    
			// set the mode for operation of the algorithm
			symmetricKey.Mode = CipherMode.CBC;
    
			// create decryptor object given key and IV vector
			ICryptoTransform decryptor = symmetricKey.CreateDecryptor(
				keyBytes, 
				initVectorBytes);
    
			// define cryptographic stream (always use Read mode for decryption)
			MemoryStream memoryStream = new MemoryStream(
				cipherTextBytes);
			CryptoStream cryptoStream = new CryptoStream(
				memoryStream, 
				decryptor,
				CryptoStreamMode.Read);
    
			// since at this point we don't know what the size of decrypted data will
			// be, allocate the buffer long enough to hold ciphertext; plaintext is
			// never longer than ciphertext
			byte[] plainTextBytes = new byte[cipherTextBytes.Length];
    
			// start decrypting data from the cryptographic stream
			int decryptedByteCount = 0;
			int bytesRead;
			while ((bytesRead = cryptoStream.Read(
				plainTextBytes, 
				decryptedByteCount, 
				plainTextBytes.Length - decryptedByteCount)) > 0)
				decryptedByteCount += bytesRead;
 
			// close streams
			try {
				memoryStream.Close();
			} catch {}
			try {
				cryptoStream.Close();
			} catch {}
    
			// convert decrypted data into a string; 
			// let us assume that the original plaintext string was UTF8-encoded 
			string plainText = Encoding.UTF8.GetString(
				plainTextBytes, 
				0, 
				decryptedByteCount);
    
			// return decrypted string
			return plainText;
		}
	}
}
