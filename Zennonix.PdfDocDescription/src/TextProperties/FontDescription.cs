/*
 * XML-serializable font settings, each stored as an attribute; StyleUtil reads Name, Bold, Italic,
 * Size and Color, but not Subscript or Superscript.
 */
using System;

using System.Xml.Serialization;

namespace Zennonix.PdfDocDescription.TextProperties
{
    [Serializable]
    public class FontDescription
    {
        [XmlAttribute()]
        public bool Bold { get; set; }

        [XmlAttribute()]
        public bool Italic { get; set; }

        [XmlAttribute()]
        public bool Subscript { get; set; }

        [XmlAttribute()]
        public bool Superscript { get; set; }

        /// <summary>
        /// Hex color in RRGGBB or AARRGGBB form, as parsed by StyleUtil.GetStyleColor.
        /// </summary>
        [XmlAttribute()]
        public string Color { get; set; }

        [XmlAttribute()]
        public float Size { get; set; }

        [XmlAttribute()]
        public string Name { get; set; }
    }
}
