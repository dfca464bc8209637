using System;
using System.Xml.Serialization;

namespace SoldeNex.Net.Core.Packets
{
	/// <summary>
	/// Simple packets that can be send by clients to "ping"
	/// the server in order to notice that the connection is
	/// still alive.
	/// </summary>
	[Serializable]
	[XmlRoot("Ping")]
	public class Ping : Packet
	{
		#region Implementation of IPacket

		/// <summary>
		/// Overridden method that just returns the expected
		/// XML with the root element.
		/// </summary>
		/// <returns>Constant string &lt;Ping/&gt;</returns>
		public override string ToXml()
		{
			// Fixed text bypasses XML serialization, so members added to Ping will not appear in
			// this output.
			return "<Ping/>";
		}

		#endregion
	}
}
