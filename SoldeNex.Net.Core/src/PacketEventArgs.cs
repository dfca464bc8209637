/*
 * Event data for a received packet, bundling the connection, session, packet and log for
 * PacketEventHandler subscribers; all four are fixed at construction and exposed read-only.
 */
using System;
using SoldeNex.Net.Core.Log;
using SoldeNex.Net.Core.Packets;

namespace SoldeNex.Net.Core
{
	public class PacketEventArgs : EventArgs
	{
		private readonly ServerConnection connection;
		private readonly ServerSession session;
		private readonly Packet packet;
		private readonly ILog log;

		public ServerConnection Connection
		{
			get { return connection; }
		}

		public ServerSession Session
		{
			get { return session; }
		}

		public Packet Packet
		{
			get { return packet; }
		}

		public ILog Log
		{
			get { return log; }
		}

		/// <summary>
		/// No argument is checked, so any of the four may be null.
		/// </summary>
		public PacketEventArgs(ServerConnection connection, ServerSession session, Packet packet, ILog log)
		{
			this.connection = connection;
			this.session = session;
			this.packet = packet;
			this.log = log;
		}
	}

	/// <summary>
	/// Event handler for packet events.
	/// </summary>
	public delegate void PacketEventHandler(object sender, PacketEventArgs e);
}
