using System;
using System.Xml.Serialization;

namespace SoldeNex.Net.Core.Packets
{
	/// <summary>
	/// Logout request for clients.
	/// </summary>
	[Serializable]
	[XmlRoot("LogoutRequest")]
	public class LogoutRequest : Request
	{
		#region Constructors

		/// <summary>
		/// Carries no fields. XmlSerializer needs this parameterless constructor.
		/// </summary>
		public LogoutRequest()
		{
		}

		#endregion
	}
}
