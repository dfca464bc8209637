/*
 * XML-serializable link between a field name in the document and a field name in the system, both
 * stored as attributes, with Value serialized as a child element.
 */
using System;

using System.Xml.Serialization;

namespace Zennonix.PdfDocDescription
{
    [Serializable]
    public class FieldMap
    {
        [XmlAttribute("DocFieldName")]
        public string DocumentFieldName { get; set; }

        [XmlAttribute("SysFieldName")]
        public string SystemFieldName { get; set; }

        public string Value { get; set; }

        public FieldMap()
        {
        }

        /// <summary>
        /// Sets only the document-side name; the system name and value stay null.
        /// </summary>
        public FieldMap(string documentField)
        {
            DocumentFieldName = documentField;
        }
    }
}
