using System;
using System.Collections;
using System.Collections.Generic;
using SoldeNex.Net.Core.Log;

namespace SoldeNex.Net.Core
{
	/// <summary>
	/// Session handler for managing sessions for the SoldeNex.Net core server.
	/// </summary>
	public class SessionHandler : ISessionHandler
	{
		#region Private Fields

		/// <summary>
		/// Keyed by session ID; every access is made under lock(this).
		/// </summary>
		private Dictionary<string, ServerSession> sessions = new Dictionary<string, ServerSession>();
		private ILog log = NullLog.Instance;

		#endregion

		#region Constructors

		public SessionHandler()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Assigning null installs the no-op log, so log calls never need a null check.
		/// </summary>
		public ILog Log { get => log; set => log = value == null ? NullLog.Instance : value; }

		/// <summary>
		/// Number of currently live sessions.
		/// </summary>
		public int Count { get { lock (this) { return sessions.Count; } } }

		/// <summary>
		/// Indexer for session handler.
		/// </summary>
		/// <param name="id">
		/// The unique session ID of a session.
		/// </param>
		/// <returns>
		/// A session.
		/// </returns>
		public ServerSession this[string id] { get { ServerSession session; lock (this) { sessions.TryGetValue(id, out session); return session; } } }
		#endregion

		#region Public Methods

		/// <summary>
		/// Creates a new session.
		/// <seealso cref="ServerSession"/>
		/// </summary>
		/// <returns>New session.</returns>
		public ServerSession Create()
		{
			// Not added to the collection here; a session only becomes visible through the indexer
			// after Assign.
			return new ServerSession();
		}

		/// <summary>
		/// Assigns a session to a connection.
		/// </summary>
		/// <param name="session">Session instance.</param>
		/// <param name="connection">Connection to assign.</param>
		public void Assign(ServerSession session, ServerConnection connection)
		{
			// SessionId must already be set, since it becomes the dictionary key; assigning an
			// existing ID replaces the older entry.
			log.Debug("SessionId {0}", session.SessionId);
			session.SetConnection(connection);
			lock (this)
				sessions[session.SessionId] = session;
		}

		/// <summary>
		/// Requests a session. If a session is recorded, it is reassigned to the connection.
		/// Otherwise; null is returned.
		/// </summary>
		/// <param name="sessionId">Session ID.</param>
		/// <param name="connection">Connection to reassign session to.</param>
		/// <returns>
		/// Session.
		/// </returns>
		public ServerSession Request(string sessionId, ServerConnection connection)
		{
			// The lookup happens under the lock, but the connection is attached outside it, so the
			// session can be abandoned in between.
			ServerSession session;

			lock (this)
				sessions.TryGetValue(sessionId, out session);

			if (session == null)
			{
				log.Info("SessionId {0} is INVALID.", sessionId);
				return null;
			}

			// Rebinds the existing session to the new connection, which is how a client resumes a
			// session after reconnecting.
			session.SetConnection(connection);
			log.Debug("SessionId {0} is valid.", sessionId);
			return session;
		}

		/// <summary>
		/// Abandons a session. The session is retracted from the session collection,
		/// Abandoned() is called and session is abandoned. If connection is still assigned to session it is also closed.
		/// </summary>
		/// <param name="session">Session to abandon.</param>
		public void Abandon(ServerSession session)
		{
			// A session without an ID was never stored, so there is nothing to abandon.
			string sessionId = session.SessionId;

			if (sessionId != null)
			{
				bool abandoned;
				lock (this)
				{
					// Check and remove happen under one lock, so when two callers abandon the same
					// session only one gets abandoned == true.
					abandoned = sessions.ContainsKey(sessionId);
					if (abandoned)
					{
						sessions.Remove(sessionId);
					}
				}

				// The event and session.Abandon run outside the lock, so handlers can call back
				// into this handler.
				if (abandoned)
				{
					log.Debug("SessionId {0}", sessionId);
					OnAbandoned(session);
					session.Abandon();
				}
			}
		}

		/// <summary>
		/// Checks for sessions that should be timed out, and assumes Abandon(Session) on these.
		/// </summary>
		/// <param name="timeout">
		/// Number of minutes of inactiveness (DateTime.UtcNow - Session.LastUpdate) 
		/// before session is abandoned.
		/// </param>
		public void CheckForTimeout(TimeSpan timeout)
		{
			// Matches are collected first and acted on after the loop, because removing from a
			// Dictionary while enumerating it throws.
			List<ServerSession> remove;
			List<string> zap;

			lock (this)
			{
				remove = new List<ServerSession>();
				zap = new List<string>();
				var now = DateTime.UtcNow;

				foreach (var entry in sessions)
				{
					// Cleaning up sessions without IDs
					// I've seen this happening some time, so I thought it wouldn't harm to
					// check for it...
					if (entry.Value.SessionId == null)
					{
						// Entries whose session has since lost its ID are dropped directly,
						// without firing Abandoned.
						zap.Add(entry.Key);
					}
					else if (now - entry.Value.LastAccess >= timeout)
					{
						remove.Add(entry.Value);
					}
				}

				foreach (var id in zap)
				{
					sessions.Remove(id);
				}
			}

			foreach (ServerSession session in remove)
			{
				if (session.Connection != null)
				{
					if (session.Connection != null && session.Connection.Client != null)
					{
						session.Connection.Server.Log.Warn("Closing Session {0} due to timeout. {1}",
							session.SessionId, session.Connection.Client.RemoteEndPoint);
						}
					else
					{
						session.Connection.Server.Log.Warn("Closing Session {0} due to timeout.",
							session.SessionId);
					}
					// The connection is closed before Abandon, so the client is cut off even
					// if Abandon finds the session already gone.
					session.Connection.Close();
				}
				// Called after the lock is released, so Abandoned handlers never run under it;
				// Abandon keeps its own removal check atomic.
				Abandon(session);
			}
		}
		#endregion

		#region Protected Methods

		/// <summary>
		/// Invokes Abandoned event.
		/// </summary>
		/// <param name="session">Session that has been abandoned.</param>
		protected virtual void OnAbandoned(ServerSession session)
		{
			if (this.abandoned != null)
			{
				// Each handler receives this handler's log through the event args.
				this.abandoned(this, new SessionEventArgs(session, this.log));
			}
		}
		#endregion

		#region Private Methods

		IEnumerator IEnumerable.GetEnumerator()
		{
			// Enumerates a snapshot taken under the lock.
			return GetEnumerator();
		}

		public IEnumerator<ServerSession> GetEnumerator()
		{
			lock (this)
				return new List<ServerSession>(sessions.Values).GetEnumerator();
		}
		#endregion

		#region Event Definitions

		private event SessionEventHandler abandoned;
		/// <summary>
		/// Occurs when a session has been abandoned.
		/// </summary>
		public event SessionEventHandler Abandoned { add { abandoned += value; } remove { abandoned -= value; } }

		#endregion
	}
}
