/*
 * XML-serializable theme template that writes Type as an attribute and the Xml text as a CDATA
 * element named Xml.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
    [Serializable]
    public class ThemeTemplate
    {
        [XmlAttribute]
        public TemplateType Type { get; set; }

        [XmlIgnore]
        public string Xml { get; set; }

        [XmlElement("Xml")]
        public XmlCDataSection XmlData
        {
            // Builds a new CDATA section from Xml on each read, and the setter copies the text
            // back, so Xml is the only stored state.
            get { return new XmlDocument().CreateCDataSection(Xml); }
            set { Xml = value.Value; }
        }
    }
}
