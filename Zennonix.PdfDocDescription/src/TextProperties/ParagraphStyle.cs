/*
 * XML-serializable paragraph layout, with each scalar stored as an attribute and Font as a child
 * element, which StyleUtil turns into inline CSS.
 */
using System;

using System.Xml.Serialization;

namespace Zennonix.PdfDocDescription.TextProperties
{
    [Serializable]
    public class ParagraphStyle
    {
        [XmlAttribute()]
        public string Name { get; set; }

        [XmlAttribute()]
        public string BackgroundColor { get; set; }

        /// <summary>
        /// Written out as margin-left in px, just as RightIndent becomes margin-right.
        /// </summary>
        [XmlAttribute()]
        public float LeftIndent { get; set; }

        [XmlAttribute()]
        public float RightIndent { get; set; }

        [XmlAttribute()]
        public string BorderColor { get; set; }

        [XmlAttribute()]
        public float BorderWidth { get; set; }

        [XmlAttribute()]
        public float MarginTop { get; set; }

        [XmlAttribute()]
        public float MarginBottom { get; set; }

        /// <summary>
        /// Lowercased into a CSS text-align value, so "Center" becomes "center".
        /// </summary>
        [XmlAttribute()]
        public string TextAlignment { get; set; }

        public FontDescription Font { get; set; }
    }
}
