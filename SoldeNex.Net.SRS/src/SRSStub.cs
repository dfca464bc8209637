/*
 * Enumerations shared with the repository server. SRSClient sends ObjectType and ObjectStatus to
 * it as plain ints, so these numeric values must match the server's.
 */
namespace SoldeNex.Net.SRS 
{
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using System.Xml.Serialization;

	[SoapType("AccessLevel", "http://schemas.microsoft.com/clr/nsassem/SoldeNex.Server/SystemRepositoryServer%2C%20Version%3D1.0.0.0%2C%20Culture%3Dneutral%2C%20PublicKeyToken%3Dnull")]
	public enum AccessLevel 
	{
		Unknown,
		NoAccess,
		Reader, 
		Editor, 
		Manager,
	}

	public enum ObjectStatus 
	{
		Disabled,
		Enabled,
	}

	[SoapType("ObjectType", "http://schemas.microsoft.com/clr/nsassem/SoldeNex.Server/SystemRepositoryServer%2C%20Version%3D1.0.0.0%2C%20Culture%3Dneutral%2C%20PublicKeyToken%3Dnull")]
	public enum ObjectType 
	{
		Unknown,
		Login,
		Group,
		Application,
		Definition,
		Folder,
		Deleted,
		/// <summary>
		/// These aliases reuse existing values: CfgApplication equals Application (3) and
		/// DeletedApplication equals Deleted (6), so each pair compares equal.
		/// </summary>
		CfgApplication = Application,
		DeletedApplication = Deleted,
		Producer = 7,
	}
}
