/*
 * Work items that each handle one packet: PacketProcessor runs the registration's callback and, if
 * that reports the packet unhandled, passes it to the server, answering any exception with an
 * ErrorResponse; PacketErrorProcessor only sends an ErrorResponse for an exception it was given.
 */
using System.Diagnostics;
using SoldeNex.Net.Core.Packets;

namespace SoldeNex.Net.Core
{
	internal class PacketProcessor
	{
		protected PacketRegistration packetRegistration;
		protected ServerConnection connection;
		protected ServerSession session;
		protected Packet packet;

		protected PacketProcessor()
		{
		}

		public PacketProcessor(PacketRegistration packetRegistration, ServerConnection connection, ServerSession session, Packet packet)
		{
			this.packetRegistration = packetRegistration;
			this.connection = connection;
			this.session = session;
			this.packet = packet;
		}

		public virtual void Process()
		{
			Stopwatch sw = Stopwatch.StartNew();
			try {
				try {
					// A false return means no callback took the packet, so the server processes it
					// instead.
					if (!packetRegistration.DoCallback(connection, session, packet)) {
						connection.Server.ProcessPacket(connection, session, packet);
					}
				}
				catch (System.Exception error) {
					connection.Send(new ErrorResponse(error));
				}
			}
			finally {
				// Kept in finally so the time is recorded per tag name even if sending the error
				// response throws.
				Performance.Add("PacketProcessor.Process." + packetRegistration.TagName, sw.Elapsed);
			}
		}

		public override string ToString()
		{
			return string.Format("SessionId={0}; Packet={1}; {2}", session.SessionId, packet.GetType(), packet.ToXml());
		}
	}

	internal class PacketErrorProcessor : PacketProcessor
	{
		private System.Exception exception;

		public PacketErrorProcessor(ServerConnection connection, System.Exception exception)
		{
			this.connection = connection;
			this.exception = exception;
		}

		public override void Process()
		{
			connection.Send(new ErrorResponse(exception));
		}

		public override string ToString()
		{
			return string.Format("Exception.Message={0}", exception.Message);
		}
	}
}
