/*
 * Holds server-side state for one client session: a dictionary of application values plus the
 * session ID, user name, last access time, authentication flag and current connection. Writes
 * through the hiding indexer, Add, Remove and Clear set the Modified flag, and RefreshLastAccess
 * clears it, so callers can tell whether values changed since the last access. The connection is
 * not serialized; the other fields travel through GetObjectData and the serialization constructor.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Collections.Generic;

namespace SoldeNex.Net.Core
{
	/// <summary>
	/// Manages the server-side state of a connection. For application-specific
	/// state-management, just extend this class and wire-it up in the
	/// <see cref="ServerApplication"/>-derived class.
	/// </summary>
	[Serializable]
	public class ServerSession : Dictionary<string,object>
	{
		#region Public properties

		private string sessionId;
		public string SessionId
		{
			get { return sessionId; }
		}

		private string userName;
		public string UserName
		{
			get { return userName; }
		}

		private DateTime lastAccess = DateTime.UtcNow;
		public DateTime LastAccess
		{
			get { return lastAccess; }
		}

		[NonSerialized]
		private ServerConnection connection;
		public ServerConnection Connection
		{
			get 
			{ 
				// A connection whose Client has become null is treated as gone and dropped here,
				// so Connected also turns false.
				if (connection != null && connection.Client == null)
				{
					connection = null;
				}

				return connection; 
			}
		}

		public bool Connected
		{
			get { return Connection != null; }
		}
	
		private bool modified;
		public bool Modified
		{
			get { return modified; }
		}

		public bool Valid
		{
			get { return ! string.IsNullOrEmpty(sessionId); }
		}

		private bool authenticated = false;
		public bool Authenticated
		{
			get { return authenticated; }
			set { authenticated = value; }
		}

		/// <summary>
		/// These members hide rather than override the Dictionary ones, so calls made through a
		/// Dictionary&lt;string,object&gt; reference do not set Modified.
		/// </summary>
		public new object this[string key]
		{
			get { return base[key]; }
			set
			{
				base[key] = value;
				modified = true;
			}
		}

		#endregion

		#region Constructors

		public ServerSession()
		{
			// A new GUID string gives each session created this way a distinct ID; the protected
			// constructor lets derived classes supply their own.
			sessionId = Guid.NewGuid().ToString();
		}

		protected ServerSession(string sessionId)
		{
			this.sessionId = sessionId;
		}

		protected ServerSession(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			if (info != null)
			{
				// Keys must match those written in GetObjectData; the connection is not restored
				// and stays null.
				sessionId = info.GetString("sessionId");
				userName = info.GetString("userName");
				lastAccess = info.GetDateTime("lastAccess");
				modified = info.GetBoolean("modified");
				authenticated = info.GetBoolean("authenticated");
			}
		}

		#endregion

		#region Public methods

		public new void Add(string key, object value)
		{
			base.Add(key, value);
			modified = true;
		}

		public new void Clear()
		{
			base.Clear();
			modified = true;
		}

		public new void Remove(string key)
		{
			base.Remove(key);
			modified = true;
		}

		/// <summary>
		/// Clears the ID, so Valid becomes false, drops the user name, connection and
		/// authentication, then empties the values, which leaves Modified set.
		/// </summary>
		public virtual void Abandon()
		{
			// clear internal values
			sessionId = null;
			userName = null;
			connection = null;
			authenticated = false;

			// clean-up derived class
			Clear();
		}

		#endregion

		#region Event handler

		/// <summary>
		/// Called before the session is locked for incoming packet processing.
		/// </summary>
		public virtual void BeforeProcessing()
		{
		}

		/// <summary>
		/// Called after the session was locked for incoming packet processing.
		/// </summary>
		public virtual void AfterProcessing()
		{
		}

		#endregion

		#region Internal methods

		internal void RefreshLastAccess()
		{
			lastAccess = DateTime.UtcNow;
			// Resetting modified makes the current values the baseline for the next access.
			modified = false;
		}

		internal void SetConnection(ServerConnection newConnection)
		{
			connection = newConnection;
			
			// Passing null detaches the session without touching the access time.
			if (newConnection != null)
			{
				RefreshLastAccess();
			}
		}

		internal void SetUserName(string authenticatedUserName)
		{
			userName = authenticatedUserName;
		}

		#endregion

		#region Implementation of ISerializable

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info != null)
			{
				info.AddValue("sessionId", sessionId);
				info.AddValue("userName", userName);
				info.AddValue("lastAccess", lastAccess);
				info.AddValue("modified", modified);
				info.AddValue("authenticated", authenticated);
			}

			base.GetObjectData(info, context);
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();

			builder.AppendFormat("ServerSession[SessionId=\"{0}\"; UserName=\"{1}\"; LastAccess=\"{2:r}\"; Authenticated=\"{3}\"; Connected=\"{4}\"; Modified=\"{5}\"; Valid=\"{6}\"",
				sessionId,
				userName,
				lastAccess,
				authenticated,
				Connected,
				modified,
				Valid);
			
			foreach (KeyValuePair<string,object> pair in this)
			{
				object value = pair.Value;
				// Each entry prints as key=TypeName{value}, so a key "count" holding 3 gives ";
				// count=Int32{3}"; the doubled braces emit literal braces.
				builder.AppendFormat("; {0}={1}{{{2}}}", pair.Key, value == null ? "null" : value.GetType().Name, value);
			}

			builder.Append("]");

			return builder.ToString();
		}

		#endregion
	}
}
