/*
 * Encrypts and decrypts user password text by handing one fixed set of key-derivation and cipher
 * settings to SecureString, so Decrypt can only reverse text made by Encrypt with these same
 * settings.
 */
using SoldeNex.Net.Core.Security;

namespace Zennonix.EnterpriseInsight.Services
{
	/// <summary>
	/// Protects the user passwords exchanged with the EnterpriseInsight server; both sides use
	/// these settings.
	/// </summary>
	public static class SecureStringEI
	{
		/// <summary>
		/// Changing any of these constants leaves text encrypted earlier unreadable here.
		/// </summary>
		private const string passPhrase = "EnterpriseInsight.Users";
		private const string saltValue = "Zennonix.EI";
		private const string hashAlgorithm = "SHA1";
		private const int passwordIterations = 2;
		private const string initVector = "E1nS1ghtUs3rP4ss";
		private const int keySize = 256;

		public static string Encrypt(string text)
		{
			return SecureString.Encrypt(text, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
		}

		public static string Decrypt(string text)
		{
			return SecureString.Decrypt(text, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize);
		}
	}
}
