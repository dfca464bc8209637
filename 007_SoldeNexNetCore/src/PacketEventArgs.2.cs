using SoldeNex.Net.Core.Packets;

namespace SoldeNex.Net.Core
{
	/// <summary>
	/// Event handler for packet events.
	/// </summary>
	public delegate void PacketEventHandler(object sender, PacketEventArgs e);
}
