/*
 * Holds a dock layout as raw XML so that settings serialization stores it as nested markup rather
 * than escaped text: ReadXml captures the element's inner markup, and WriteXml emits it unchanged.
 */
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Zennonix.Empathy.Admin.Framework
{
    public class DockLayout : IXmlSerializable
    {
        public string Xml { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            this.Xml = reader.ReadInnerXml();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteRaw(this.Xml);
        }
    }
}
