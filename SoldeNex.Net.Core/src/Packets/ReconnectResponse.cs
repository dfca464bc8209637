using System;
using System.Xml.Serialization;

namespace SoldeNex.Net.Core.Packets
{
	/// <summary>
	/// Implements a response to a <see cref="ReconnectRequest"/>,
	/// returning the status of the reconnection (accepted or rejected).
	/// </summary>
	[Serializable]
	[XmlRoot("ReconnectResponse")]
	public class ReconnectResponse : Response
	{
		#region Public properties

		[XmlAttribute]
		public ReconnectStatus Status { get; set; }

		[XmlAttribute]
		public string SessionId { get; set; }

		[XmlElement]
		public string Message { get; set; }

		#endregion

		#region Constructors

		public ReconnectResponse()
		{
		}

		/// <summary>
		/// Creates an acceptance response.
		/// </summary>
		public ReconnectResponse(string sessionId, ReconnectStatus status)
		{
			// An acceptance leaves Message null.
			SessionId = sessionId;
			Status = status;
		}
		
		/// <summary>
		/// Creates a rejecting response.
		/// </summary>
		public ReconnectResponse(ReconnectStatus status, string message)
		{
			// A rejection leaves SessionId null; Status tells the caller which case applies.
			Status = status;
			Message = message;
		}

		#endregion
	}
}
