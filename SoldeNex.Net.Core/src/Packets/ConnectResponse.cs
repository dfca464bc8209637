/*
 * Connect response packet serialized under a ConnectResponse root, with the server timestamp as an
 * attribute.
 */
using System;
using System.Xml.Serialization;

namespace SoldeNex.Net.Core.Packets
{
	[Serializable]
	[XmlRoot("ConnectResponse")]
	public class ConnectResponse : Response
	{
		[XmlAttribute]
		public DateTime ServerTimeStamp { get; set; }
		
		public ConnectResponse()
		{
		}
	}
}
