using System;
using System.Net;

namespace SoldeNex.Net.Core.Encoding
{
	/// <summary>
	/// Public interface for packet encodings used when transferring packets.
	/// </summary>
	public interface IPacketEncoding
	{
		/// <summary>
		/// Gets the name of the encoding.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Gets the description of the encoding.
		/// </summary>
		string Description { get; }

		/// <summary>
		/// Creates a new encoding instance for the given client address.
		/// </summary>
		/// <param name="clientIPAddress">Address of the client.</param>
		/// <returns>A packet encoding instance.</returns>
		IPacketEncoding Create(IPAddress clientIPAddress);

		/// <summary>
		/// Encodes an XML packet.
		/// </summary>
		/// <param name="xml">XML to encode.</param>
		/// <returns>Encoded data.</returns>
		byte[] Encode(string xml);

		/// <summary>
		/// Decodes received data.
		/// </summary>
		/// <param name="data">Buffer</param>
		/// <param name="index">Start position.</param>
		/// <param name="count">Number of bytes.</param>
		void Decode(byte[] data, int index, int count);

		/// <summary>
		/// Fetches the next completely decoded packet.
		/// </summary>
		/// <returns>XML of the packet or null if none is complete.</returns>
		string ReceiveDecodedPacket();
	}
}
