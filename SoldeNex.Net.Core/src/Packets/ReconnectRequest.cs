/*
 * A request packet that carries only a session ID, written as the SessionId attribute of the
 * ReconnectRequest element.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace SoldeNex.Net.Core.Packets
{
	/// <summary>
	/// Implements a re-connect to an existing session.
	/// </summary>
	[Serializable]
	[XmlRoot("ReconnectRequest")]
	public class ReconnectRequest : Request
	{
		#region Public properties

		[XmlAttribute]
		public string SessionId { get; set; }

		#endregion

		#region Constructors

		public ReconnectRequest()
		{
		}

		public ReconnectRequest(string sessionId)
		{
			SessionId = sessionId;
		}

		#endregion
	}
}
