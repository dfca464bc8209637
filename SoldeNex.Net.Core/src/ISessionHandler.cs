/*
 * Contract for a session store that creates sessions, binds them to connections, looks them up by
 * ID, and abandons them on request or timeout, raising Abandoned.
 */
using System;
using System.Collections.Generic;
using SoldeNex.Net.Core.Log;

namespace SoldeNex.Net.Core
{
	/// <summary>
	/// Public interface for session handling.
	/// </summary>
	public interface ISessionHandler : IEnumerable<ServerSession>, ILogger
	{
		event SessionEventHandler Abandoned;

		int Count { get; }
		ServerSession this[string id] { get; }

		ServerSession Create();
		void Assign(ServerSession session, ServerConnection connection);
		ServerSession Request(string sessionId, ServerConnection connection);
		void Abandon(ServerSession session);
		void CheckForTimeout(TimeSpan timeout);
	}
}
