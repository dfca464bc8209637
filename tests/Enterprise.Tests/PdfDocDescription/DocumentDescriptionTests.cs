/*
 * Round-trips a DocumentDescription through both save/load pairs and compares the result with a
 * fresh sample. The comparison goes through XmlSerializer output, so any public property lost on
 * the way makes the two strings differ.
 */
using System.IO;
using System.Xml.Serialization;
using Xunit;
using Zennonix.PdfDocDescription;
using Zennonix.PdfDocDescription.TextProperties;

namespace Enterprise.Tests.PdfDocDescription
{
    public class DocumentDescriptionTests
    {
        /// <summary>
        /// Sets every kind of property at least once, including text with XML-special characters, a
        /// styled font and a second content part that only points at an external file.
        /// </summary>
        private static DocumentDescription Sample()
        {
            var dd = new DocumentDescription { TemplatePath = "template.pdf", Culture = "de", SecureOutput = true, OwnerPassword = "o", UserPassword = "u" };
            dd.AddFieldMap(new FieldMap("Customer.Name") { SystemFieldName = "customer", Value = "Jane <Doe>" });
            dd.AddStyle(new ParagraphStyle
            {
                Name = "title", TextAlignment = "Center", BackgroundColor = "EEEEEE", BorderColor = "000000", BorderWidth = 1.5f,
                LeftIndent = 2, RightIndent = 3, MarginTop = 4, MarginBottom = 5,
                Font = new FontDescription { Name = "Arial", Bold = true, Italic = true, Color = "FF0000", Size = 14 }
            });
            dd.AddContent(new DocumentContent
            {
                Header = "[title]Chat", PageFooter = "Page {p} of {n}", BookmarkName = "Chat", TemplatePageIndex = 1,
                ContentType = TextContentType.Html, TextContent = "<p>Hi &amp; bye</p>", MarginTop = 10, MarginBottom = 11, MarginLeft = 12, MarginRight = 13
            });
            dd.AddContent(new DocumentContent { ExternalDocumentPath = "appendix.pdf" });
            return dd;
        }

        /// <summary>
        /// Every public property, as XmlSerializer writes it.
        /// </summary>
        private static string Dump(DocumentDescription dd)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(DocumentDescription)).Serialize(writer, dd);
            return writer.ToString();
        }

        [Fact]
        public void SaveAndLoadKeepEveryProperty()
        {
            // NewPath already ends in .pdf, so the file is named ...pdf.xml; only the path matters
            // here.
            var path = PdfTestKit.NewPath("dd") + ".xml";
            Sample().Save(path);

            Assert.Equal(Dump(Sample()), Dump(DocumentDescription.Load(path)));
        }

        [Fact]
        public void SaveManuallyAndLoadManuallyKeepEveryProperty()
        {
            var path = PdfTestKit.NewPath("ddm") + ".xml";
            Sample().SaveManually(path);
            // LoadManually fills an existing instance, so a new empty one is built first.
            var loaded = new DocumentDescription();
            loaded.LoadManually(path);

            Assert.Equal(Dump(Sample()), Dump(loaded));
        }
    }
}
