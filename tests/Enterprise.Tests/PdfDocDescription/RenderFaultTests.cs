/*
 * Covers rendering edge cases: colour strings and culture names, opaque colours, markup tokens at
 * line ends, a field map that shares a placeholder name, and an HTML link whose target falls on a
 * later page.
 */
using System.Globalization;
using System.Linq;
using PdfSharpCore.Pdf;
using Xunit;
using Zennonix.PdfDocDescription;
using Zennonix.PdfDocDescription.TextProperties;

namespace Enterprise.Tests.PdfDocDescription
{
    public class RenderFaultTests
    {
        private static PdfDictionary[] Links(PdfPage page)
        {
            var annots = page.Elements.GetArray("/Annots");
            // A page without /Annots gives an empty array.
            return Enumerable.Range(0, annots == null ? 0 : annots.Elements.Count).Select(i => annots.Elements.GetDictionary(i))
                .Where(a => a.Elements.GetName("/Subtype") == "/Link").ToArray();
        }

        [Fact]
        public void ColourAndCultureRules()
        {
            // Six hex digits map to rgb, "ff8000" to 255,128,0; with eight digits the first pair
            // is alpha and comes last, "80FF0000" giving rgba(255,0,0,128).
            Assert.Equal("rgb(255,128,0)", StyleUtil.GetStyleColor("ff8000"));
            Assert.Equal("rgba(255,0,0,128)", StyleUtil.GetStyleColor("80FF0000"));
            // A two-letter Culture expands to a full culture name: "en" to en-US, "de" to de-DE.
            Assert.Equal("en-US", new DocumentDescription { Culture = "en" }.CultureInfo.Name);
            Assert.Equal("de-DE", new DocumentDescription { Culture = "de" }.CultureInfo.Name);
        }

        [Fact]
        public void SixDigitColoursAreOpaque()
        {
            var dd = new DocumentDescription();
            dd.AddStyle(new ParagraphStyle { Name = "s", BackgroundColor = "FFFF00", Font = new FontDescription { Color = "FF0000" } });
            // The opaque header comes first, so a transparent colour after it would need its own /ca 0.
            dd.AddContent(new DocumentContent { Header = "Title", TextContent = "[s]Visible" });

            var path = PdfTestKit.Render(dd);

            var doc = PdfTestKit.Open(path);
            var states = doc.Pages[0].Resources.Elements.GetDictionary("/ExtGState");
            // Collects /ca and /CA from every graphics state on the page, counting a missing entry
            // as 1; no state may set either to 0.
            var alphas = states == null ? new double[0] : states.Elements.Keys
                .SelectMany(k => new[] { "/ca", "/CA" }.Select(a => states.Elements.GetDictionary(k).Elements.ContainsKey(a) ? states.Elements.GetDictionary(k).Elements.GetReal(a) : 1)).ToArray();
            Assert.DoesNotContain(0.0, alphas);
            Assert.Contains("Visible", PdfTestKit.Text(path));
        }

        [Fact]
        public void MarkupTokensAtLineEndsAndSystemFieldNames()
        {
            var dd = new DocumentDescription();
            // A field map named like a system placeholder must not abort the render.
            dd.AddFieldMap(new FieldMap("f") { SystemFieldName = "n", Value = "x" });
            // [>Intro] ends a line and "[[]" ends the text; the output must hold a literal "["
            // after abc.
            dd.AddContent(new DocumentContent { BookmarkName = "Intro", TextContent = "Go to [>Intro]\nabc[[]", PageFooter = "{p}/{n}" });

            var path = PdfTestKit.Render(dd);

            var text = PdfTestKit.Text(path);
            Assert.Contains("abc[", text);
            // {n} still gives the page count, not the field map's value x.
            Assert.Contains("1/1", text);
            Assert.Equal(new[] { "Intro" }, Links(PdfTestKit.Open(path).Pages[0]).Select(l => l.Elements.GetString("/Dest")).ToArray());
        }

        [Fact]
        public void HtmlLinksLandOnTheirTargetPage()
        {
            var dd = new DocumentDescription();
            dd.AddContent(new DocumentContent { TextContent = "Cover" });
            // Sixty paragraphs push the heading with id far onto the next page, so the link on
            // page 1 must point at page 2.
            dd.AddContent(new DocumentContent
            {
                ContentType = TextContentType.Html,
                TextContent = "<a href='#far'>jump</a>" + string.Concat(Enumerable.Repeat("<p>line</p>", 60)) + "<h2 id='far'>Far</h2>"
            });
            dd.AddContent(new DocumentContent { TextContent = "After" });

            var doc = PdfTestKit.Open(PdfTestKit.Render(dd));

            // Four pages: the cover, two for the HTML part, and one for the last part.
            Assert.Equal(4, doc.PageCount);
            var dest = Links(doc.Pages[1]).Single().Elements.GetArray("/Dest");
            Assert.Equal(doc.Pages[2].Reference, dest.Elements.GetReference(0));
        }
    }
}
