using System;
using System.Xml;
using System.Xml.Serialization;

namespace SoldeNex.Net.Core.Packets
{
	/// <summary>
	/// Implements a response to a <see cref="LoginRequest"/>,
	/// returning the status of the login (accepted or rejected)
	/// and a new session ID to use with future requests.
	/// </summary>
	[Serializable]
	[XmlRoot("LoginResponse")]
	public class LoginResponse : Response
	{
		#region Public properties

		[XmlAttribute]
		public LoginStatus Status { get; set; }

		[XmlAttribute]
		public string SessionId { get; set; }

		[XmlElement]
		public string Message { get; set; }

		/// <summary>
		/// The text comes from TimeSpan.ToString and is read back with TimeSpan.Parse, so twenty
		/// minutes travels as "00:20:00". Both sides must use this form.
		/// </summary>
		[XmlAttribute("SessionTimeout", DataType="duration")]
		public string XmlSessionTimeout
		{
			get { return SessionTimeout.ToString(); }
			set { SessionTimeout = System.TimeSpan.Parse(value); }
		}

		[XmlIgnore]
		public TimeSpan SessionTimeout { get; set; }

		#endregion

		#region Constructors

		public LoginResponse()
		{
		}

		/// <summary>
		/// Creates an acceptance response.
		/// </summary>
		public LoginResponse(string sessionId, LoginStatus status, TimeSpan sessionTimeout)
		{
			// An acceptance leaves Message null.
			SessionId = sessionId;
			Status = status;
			SessionTimeout = sessionTimeout;
		}
		
		/// <summary>
		/// Creates a rejecting response.
		/// </summary>
		public LoginResponse(LoginStatus status, string message)
		{
			// A rejection leaves SessionId null and SessionTimeout at zero.
			Status = status;
			Message = message;
		}
		#endregion
	}
}
