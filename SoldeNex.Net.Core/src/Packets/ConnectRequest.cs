/*
 * Connect request packet serialized under a ConnectRequest root, with the client timestamp as an
 * attribute.
 */
using System;
using System.Xml.Serialization;

namespace SoldeNex.Net.Core.Packets
{
	[Serializable]
	[XmlRoot("ConnectRequest")]
	public class ConnectRequest : Request
	{
		[XmlAttribute]
		public DateTime ClientTimeStamp { get; set; }

		public ConnectRequest()
		{
		}
	}
}
