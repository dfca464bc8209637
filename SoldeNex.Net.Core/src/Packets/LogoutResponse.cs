/*
 * Carries the outcome of a logout back to the client as a status plus a message, both written as
 * XML attributes of the LogoutResponse element.
 */
using System;
using System.Xml.Serialization;

namespace SoldeNex.Net.Core.Packets
{
	/// <summary>
	/// Logout response for clients.
	/// </summary>
	[Serializable]
	[XmlRoot("LogoutResponse")]
	public class LogoutResponse : Response
	{
		#region Public properties

		[XmlAttribute]
		public LogoutStatus Status { get; set; }

		[XmlAttribute]
		public string Message { get; set; }

		#endregion

		#region Constructors

		public LogoutResponse()
		{
		}

		public LogoutResponse(LogoutStatus status, string message)
		{
			Status = status;
			Message = message;
		}

		#endregion
	}
}
