using System;
using System.Xml.Serialization;

namespace Zennonix.PdfDocDescription
{
    /// <summary>
    /// Document contents which can contain amongst others: styled xml formatted text, PDF file or image.
    /// </summary>
    [Serializable]
    public class DocumentContent
    {
        /// <summary>
        /// Submits bookmark name for PDF outline.
        /// If it is not empty a outline will be generated for this content.
        /// Useful for merging PDF files exports.
        /// </summary>
        [XmlAttribute]
        public string BookmarkName { get; set; }

        /// <summary>
        /// Will be used only for a template PDF file. 
        /// If it is provided only specified page number will be used.
        /// </summary>
        [XmlAttribute]
        public int TemplatePageIndex { get; set; }

        /// <summary>
        /// Top margin described in template page units.
        /// </summary>
        public int MarginTop { get; set; }

        public int MarginBottom { get; set; }

        public int MarginLeft { get; set; }

        public int MarginRight { get; set; }

        public string Header { get; set; }

        public string PageFooter { get; set; }

        /// <summary>
        /// Text content (XML formatted text with styles)
        /// </summary>
        public string TextContent { get; set; }

        public TextContentType ContentType { get; set; }

        /// <summary>
        /// External document path
        /// </summary>
        public string ExternalDocumentPath { get; set; }

        /// <summary>
        /// Internal, so XmlSerializer neither writes nor reads these page bounds; after a load they
        /// hold 0 until the code that lays out pages sets them.
        /// </summary>
        internal int FirstPage { get; set; }
        internal int LastPage { get; set; }
    }
}
