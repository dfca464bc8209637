/*
 * Wraps one IPacketEncoding and passes Encode, Decode and ReceiveDecodedPacket to whichever
 * encoding CurrentEncoding holds. That encoding can be replaced at runtime. After a swap, packets
 * still queued in the old encoding are no longer returned, and Name reports the current encoding.
 */
using System;
using System.Net;

namespace SoldeNex.Net.Core.Encoding
{
	public sealed class DynamicPacketEncoding : IPacketEncoding
	{
		#region Implementation

		private readonly IPacketEncoding initialEncoding;
		private IPacketEncoding currentEncoding;

		#endregion Implementation

		#region Properties

		public IPacketEncoding InitialEncoding
		{
			get { return this.initialEncoding; }
		}

		public IPacketEncoding CurrentEncoding
		{
			get { return this.currentEncoding; }
			set { this.currentEncoding = value; }
		}

		#endregion Properties

		public DynamicPacketEncoding()
		{
			this.initialEncoding = new UTF8PacketEncoding();
			this.currentEncoding = this.initialEncoding;
		}
		
		public DynamicPacketEncoding(IPacketEncoding encoding)
		{
			this.initialEncoding = encoding;
			this.currentEncoding = encoding;
		}

		#region IPacketEncoding Members

		public string Name
		{
			get { return String.Format("Dynamic ({0})", this.currentEncoding.Name); }
		}

		public string Description
		{
			get { return "Dynamic packet encoding using replacable implementations at runtime"; }
		}

		public IPacketEncoding Create(IPAddress clientIPAddress)
		{
			// Each new client starts from a copy of the initial encoding, not the current one, so
			// a swap does not carry over to clients created later.
			return new DynamicPacketEncoding(this.initialEncoding.Create(clientIPAddress));
		}

		public byte[] Encode(string xml)
		{
			return this.currentEncoding.Encode(xml);
		}

		public void Decode(byte[] data, int index, int count)
		{
			this.currentEncoding.Decode(data, index, count);
		}

		public string ReceiveDecodedPacket()
		{
			return this.currentEncoding.ReceiveDecodedPacket();
		}

		#endregion
	}
}
