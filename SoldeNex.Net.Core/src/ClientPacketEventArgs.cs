/*
 * Event data that hands one Packet to handlers through a read-only property.
 */
using System;

namespace SoldeNex.Net.Core
{
	public class ClientPacketEventArgs : EventArgs
	{
		private Packet packet;
		public Packet Packet
		{
			get { return this.packet; }
		}

		public ClientPacketEventArgs(Packet packet)
		{
			this.packet = packet;
		}
	}
}
