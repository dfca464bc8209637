/*
 * Base for response packets; Id is serialized as an attribute.
 */
using System.Xml.Serialization;

namespace SoldeNex.Net.Core.Packets
{
	public abstract class Response : Packet
	{
		[XmlAttribute]
		public int Id { get; set; }
		
		protected Response()
		{
		}
	}
}
