using System;
using System.Xml.Serialization;
using System.Security.Cryptography;
using SoldeNex.Net.Core.Security;
using System.Security.Permissions;


namespace SoldeNex.Net.Core.Packets
{
	/// <summary>
	/// Implements a user-name/password combination for client
	/// logins.
	/// </summary>
	[Serializable]
	[XmlRoot("LoginRequest")]
	public class LoginRequest : Request, ICloneable
	{
		#region Private variables

		// init vector (0..15), hash algorithm (16..19), password (20..35)
		internal static char[] Data = ("IV_PLACEHOLDER16" + "SHA1" + "KEY_PLACEHOLDER1").ToCharArray();

		#endregion

		#region Public properties

		[XmlAttribute]
		public string UserName { get; set; }

		[XmlAttribute("Password")]
		public string CryptedPassword { get; set; }

		/// <summary>
		/// Not serialized; the XML carries only CryptedPassword. Reading decrypts with the current
		/// Id as salt, so the value must be read before Id changes and written again afterwards.
		/// </summary>
		[XmlIgnore]
		public string Password
		{
			get { return Decrypt(CryptedPassword); }
			set { CryptedPassword = Encrypt(value); }
		}

		#endregion

		#region Constructors

		public LoginRequest(){}

		public LoginRequest(string userName, string password)
		{
			UserName = userName;
			Password = password;
		}

		#endregion

		#region Implementation of IPacket

		/// <summary>
		/// Overridden method that re-encrypts the password with the new ID.
		/// </summary>
		public override void GenerateNewId()
		{
			// save old password
			string password = Password;
			
			// generate new ID
			base.GenerateNewId();

			// re-encrypt password so that it can
			// be serialized with new ID
			Password = password;
		}

		#endregion

		#region Internal string de-/encryption

		/// <summary>
		/// Uses chars 20..35 of Data as passphrase, 16..19 as hash name and 0..15 as init vector.
		/// The request Id is the salt, so the same password encrypts differently per request. The
		/// result decrypts only under the same Id.
		/// </summary>
		internal string Encrypt(string password)
		{
			return SecureString.Encrypt(
				password,							// text that will be encrypted
				new string(Data, 20, 16),			// password
				Id.ToString(),						// salt (is different for each request)
				new string(Data, 16, 4),			// hash algorithm 
				2,									// number of iterations to derive the key
				new string(Data, 0, 16),			// init vector
				256);								// derived key length (32 bytes are used for encrypting the string)
		}

		internal string Decrypt(string password)
		{
			return SecureString.Decrypt(
				password,							// text that will be decrypted
				new string(Data, 20, 16),			// password
				Id.ToString(),						// salt (is different for each request)
				new string(Data, 16, 4),			// hash algorithm 
				2,									// number of iterations to derive the key
				new string(Data, 0, 16),			// init vector
				256);								// derived key length (32 bytes are used for decrypting the string)
		}

		#endregion

		#region Implementation of ICloneable

		/// <summary>
		/// Decrypts and then encrypts again through the constructor under the clone's own Id,
		/// instead of copying CryptedPassword.
		/// </summary>
		public virtual object Clone()
		{
			return new LoginRequest(UserName, Password);
		}

		#endregion
	}
}
