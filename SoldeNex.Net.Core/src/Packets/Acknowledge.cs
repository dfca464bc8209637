/*
 * An acknowledgement packet holding one integer Id, written as the Id attribute of an Ack element.
 */
using System;
using System.Xml.Serialization;

namespace SoldeNex.Net.Core.Packets
{
    [Serializable]
    [XmlRoot("Ack")]
    public sealed class Acknowledge : Packet
    {
        [XmlAttribute]
        public int Id {get;set;}

        public Acknowledge() { }

        public Acknowledge(int id)
        {
            Id = id;
        }

        public override string ToXml()
        {
            // This hand-built string must stay in step with the XmlRoot and XmlAttribute names
            // above.
            return "<Ack Id=\"" + Id + "\" />";
        }
    }
}
