/*
 * Renders DocumentDescription objects to PDF with DocumentWriter and checks the output two ways:
 * PdfSharpCore reads the structure (annotations, outlines, named destinations, resources) and
 * poppler tools extract text, fonts and permissions. Helpers turn raw PDF dictionaries into lists
 * of links, page indexes and a name-to-destination map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;
using Xunit;
using Zennonix.PdfDocDescription;
using Zennonix.PdfDocDescription.TextProperties;

namespace Enterprise.Tests.PdfDocDescription
{
    public class DocumentWriterTests
    {
        /// <summary>
        /// Base64 PNG data placed in an HTML data URI to check that inline images get embedded.
        /// </summary>
        private const string RedPixel = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==";

        private static List<PdfDictionary> Links(PdfPage page)
        {
            var annots = page.Elements.GetArray("/Annots");
            var links = new List<PdfDictionary>();
            // A page without /Annots yields an empty list; only annotations whose /Subtype is
            // /Link are kept.
            for (int i = 0; annots != null && i < annots.Elements.Count; i++)
                if (annots.Elements.GetDictionary(i).Elements.GetName("/Subtype") == "/Link")
                    links.Add(annots.Elements.GetDictionary(i));
            return links;
        }

        private static int PageIndexOf(PdfDocument doc, PdfArray dest)
        {
            // The first element of a destination array references the target page, matched against
            // each page's reference; -1 means no page matched.
            var target = dest.Elements.GetReference(0);
            for (int i = 0; i < doc.PageCount; i++)
                if (doc.Pages[i].Reference == target)
                    return i;
            return -1;
        }

        private static Dictionary<string, PdfArray> NamedDests(PdfDocument doc)
        {
            var names = doc.Internals.Catalog.Elements.GetDictionary("/Names").Elements.GetDictionary("/Dests").Elements.GetArray("/Names");
            var result = new Dictionary<string, PdfArray>();
            // /Names is a flat array of alternating name and destination entries, hence the step
            // of two.
            for (int i = 0; i < names.Elements.Count; i += 2)
                result[names.Elements.GetString(i)] = names.Elements.GetArray(i + 1);
            return result;
        }

        [Fact]
        public void StyledTextWithFootersAndPageNumbers()
        {
            var dd = new DocumentDescription();
            dd.AddStyle(new ParagraphStyle { Name = "red", Font = new FontDescription { Bold = true, Color = "FF0000", Size = 14 } });
            dd.AddFieldMap(new FieldMap("unused") { SystemFieldName = "customer", Value = "ACME" });
            // {customer} is filled from the field map's SystemFieldName, so the first footer reads
            // "Page 1 of 2 for ACME".
            dd.AddContent(new DocumentContent { Header = "Report", TextContent = "[red]Alert[.]Plain text line", PageFooter = "Page {p} of {n} for {customer}" });
            dd.AddContent(new DocumentContent { TextContent = "Second part", PageFooter = "Page {p} of {n}" });

            var path = PdfTestKit.Render(dd);

            // Each content part starts its own page, so two short parts give two pages.
            Assert.Equal(2, PdfTestKit.Open(path).PageCount);
            var text = PdfTestKit.Text(path);
            foreach (var expected in new[] { "Report", "Alert", "Plain text line", "Second part", "Page 1 of 2 for ACME", "Page 2 of 2" })
                Assert.Contains(expected, text);
            // Arial resolves to its metric clone, not to some other installed face.
            Assert.Contains("Liberation Sans", PdfTestKit.Run("pdffonts", "\"" + path + "\""));
        }

        [Fact]
        public void TemplateFormFieldsAreFilledFromFieldMaps()
        {
            var dd = new DocumentDescription { TemplatePath = PdfTestKit.MakePdf(true, "Template one") };
            // The widget's own name is "Name": the fully qualified name must match.
            dd.AddFieldMap(new FieldMap("Customer.Name") { Value = "Jane Doe" });
            // TemplatePageIndex counts from 1, so this part is the template's first page.
            dd.AddContent(new DocumentContent { TemplatePageIndex = 1 });

            var doc = PdfTestKit.Open(PdfTestKit.Render(dd));

            Assert.NotNull(doc.AcroForm);
            var widget = doc.Pages[0].Elements.GetArray("/Annots").Elements.GetDictionary(0);
            Assert.Equal("Jane Doe", widget.Elements.GetString("/V"));
            // Bit 1 of /Ff is the PDF ReadOnly field flag, so the filled field must be read-only.
            Assert.Equal(1, widget.Elements.GetInteger("/Ff") & 1);
        }

        [Fact]
        public void HtmlPartIsLaidOut()
        {
            var dd = new DocumentDescription();
            // The content mixes an inline colour with an empty font-family, a list, a table and an
            // image, all of which must render without failing.
            dd.AddContent(new DocumentContent
            {
                ContentType = TextContentType.Html,
                Header = "Transcript",
                TextContent = "<p style='color:rgb(0,0,255);font-family:;'>Hello <b>world</b></p><ul><li>One</li><li>Two</li></ul>" +
                              "<table border='1'><tr><th>Agent</th><td>Bob</td></tr></table><img width='40' height='40' src='data:image/png;base64," + RedPixel + "'/>"
            });

            var path = PdfTestKit.Render(dd);

            var text = PdfTestKit.Text(path);
            foreach (var expected in new[] { "Transcript", "Hello world", "One", "Two", "Agent", "Bob" })
                Assert.Contains(expected, text);
            var doc = PdfTestKit.Open(path);
            // The part's Header also becomes its outline entry.
            Assert.Equal("Transcript", doc.Outlines[0].Title);
            var xobjects = doc.Pages[0].Resources.Elements.GetDictionary("/XObject");
            // An XObject with /Subtype /Image shows the data URI image was embedded rather than
            // dropped.
            Assert.Contains(xobjects.Elements.Keys, k => xobjects.Elements.GetDictionary(k).Elements.GetName("/Subtype") == "/Image");
        }

        [Fact]
        public void ExternalPdfAndTemplatePageParts()
        {
            var dd = new DocumentDescription { TemplatePath = PdfTestKit.MakePdf(false, "Template one", "Template two") };
            dd.AddContent(new DocumentContent { ExternalDocumentPath = PdfTestKit.MakePdf(false, "External A", "External B") });
            dd.AddContent(new DocumentContent { TemplatePageIndex = 2 });
            dd.AddContent(new DocumentContent { TemplatePageIndex = 1, TextContent = "Over template" });

            var path = PdfTestKit.Render(dd);

            // Pages come out in content order: both external pages, template page 2, then template
            // page 1 with text drawn over it.
            Assert.Equal(4, PdfTestKit.Open(path).PageCount);
            var pages = new[] { "External A", "External B", "Template two", "Over template" };
            // pdftotext with equal -f and -l extracts one page at a time, so each text is checked
            // on its own page.
            for (int i = 0; i < 4; i++)
                Assert.Contains(pages[i], PdfTestKit.Run("pdftotext", "-layout -f " + (i + 1) + " -l " + (i + 1) + " \"" + path + "\" -"));
            Assert.Contains("Template one", PdfTestKit.Run("pdftotext", "-layout -f 4 -l 4 \"" + path + "\" -"));
        }

        [Fact]
        public void BookmarksNamedDestinationsAndLinks()
        {
            var dd = new DocumentDescription();
            dd.AddContent(new DocumentContent { BookmarkName = "Intro", TextContent = "Welcome" });
            dd.AddContent(new DocumentContent { BookmarkName = "Details", ContentType = TextContentType.Html, TextContent = "<p>Details here</p>" });
            dd.AddContent(new DocumentContent { ContentType = TextContentType.Html, TextContent = "<h2>Sub &amp; more</h2>" });
            dd.AddContent(new DocumentContent { TextContent = "See [>Sub & more] and [>Intro]" });

            var doc = PdfTestKit.Open(PdfTestKit.Render(dd));

            // Outline entries come from BookmarkName and from the HTML heading, whose &amp; is
            // decoded.
            Assert.Equal(new[] { "Intro", "Details", "Sub & more" }, doc.Outlines.Select(o => o.Title).ToArray());
            var dests = NamedDests(doc);
            // Each part starts a new page, so the three destinations land on pages 0, 1 and 2.
            Assert.Equal(0, PageIndexOf(doc, dests["Intro"]));
            Assert.Equal(1, PageIndexOf(doc, dests["Details"]));
            Assert.Equal(2, PageIndexOf(doc, dests["Sub & more"]));
            // [>name] in plain text becomes a link whose /Dest is the destination name, in text
            // order.
            Assert.Equal(new[] { "Sub & more", "Intro" }, Links(doc.Pages[3]).Select(l => l.Elements.GetString("/Dest")).ToArray());
        }

        [Fact]
        public void PasswordsAndPermissions()
        {
            var dd = new DocumentDescription { SecureOutput = true, OwnerPassword = "own", UserPassword = "usr", TemplatePath = PdfTestKit.MakePdf(true, "Form") };
            dd.AddFieldMap(new FieldMap("Name") { Value = "Jane Doe" });
            dd.AddContent(new DocumentContent { TemplatePageIndex = 1 });

            var path = PdfTestKit.Render(dd);

            // Without a password the encrypted file cannot be opened.
            Assert.ThrowsAny<Exception>(() => PdfReader.Open(path, PdfDocumentOpenMode.Import));
            // pdfinfo reports the permission flags once the file is opened with the user password.
            var info = PdfTestKit.Run("pdfinfo", "-upw usr \"" + path + "\"");
            Assert.Contains("change:no", info);
            Assert.Contains("addNotes:no", info);
            // The form is flattened: the value is page text and no widget is left.
            Assert.Contains("Jane Doe", PdfTestKit.Run("pdftotext", "-upw usr \"" + path + "\" -"));
            var annots = PdfReader.Open(path, "usr", PdfDocumentOpenMode.Import).Pages[0].Elements.GetArray("/Annots");
            Assert.True(annots == null || annots.Elements.Count == 0);
        }
    }
}
