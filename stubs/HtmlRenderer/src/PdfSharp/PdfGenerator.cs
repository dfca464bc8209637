// Replaces TheArtOfDev.HtmlRenderer.PdfSharp.PdfGenerator of HtmlRenderer.PdfSharp (not served): lays HTML out
// with MigraDocCore and draws it onto PdfSharpCore pages.
using System;
using System.Collections.Generic;
using System.Web;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Fields;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using TheArtOfDev.HtmlRenderer.Core;

namespace TheArtOfDev.HtmlRenderer.PdfSharp
{
    /// <summary>
    /// Lays the HTML out as a MigraDocCore document sized to the page, then draws each formatted
    /// page onto a page appended to the PDF, either a blank page of that size or a copy of the
    /// template page. Each bookmark field found in paragraphs and table cells is reported once,
    /// with its 0-based page index in the whole PDF. Any exception is caught and passed to the
    /// config's RenderError event rather than thrown.
    /// </summary>
    public static class PdfGenerator
    {
        /// <summary>
        /// Adds as many blank pages of the configured size as the HTML needs and draws it on them.
        /// </summary>
        public static void AddPdfPages(PdfDocument document, string html, PdfGenerateConfig config)
        {
            AddPages(document, null, 0, html, config);
        }

        /// <summary>
        /// Like the other form, but every page added is a copy of templateDocument's page
        /// templatePageIndex (0-based) with the HTML drawn over it. templateDocument is open in
        /// Import mode.
        /// </summary>
        public static void AddPdfPages(PdfDocument document, PdfDocument templateDocument, int templatePageIndex, string html, PdfGenerateConfig config)
        {
            AddPages(document, templateDocument, templatePageIndex, html, config);
        }

        private static void AddPages(PdfDocument document, PdfDocument templateDocument, int templatePageIndex, string html, PdfGenerateConfig config)
        {
            try
            {
                XSize size;
                PdfPage templatePage = null;
                if (templateDocument != null)
                {
                    templatePage = templateDocument.Pages[templatePageIndex];
                    size = config.PageSize == PdfSharpCore.PageSize.Undefined && config.ManualPageSize.Width > 0
                        ? config.ManualPageSize : new XSize(templatePage.Width.Point, templatePage.Height.Point);
                }
                else
                    size = config.GetPageSize();

                var layout = new HtmlLayout(config);
                Document migraDoc = layout.Build(html ?? string.Empty, size);
                var renderer = new DocumentRenderer(migraDoc);
                renderer.PrepareDocument();

                var reported = new HashSet<string>();
                int firstPage = document.PageCount;
                for (int n = 1; n <= renderer.FormattedDocument.PageCount; n++)
                {
                    PdfPage page;
                    if (templatePage != null)
                        page = document.AddPage(templatePage);
                    else
                    {
                        page = document.AddPage();
                        page.Width = XUnit.FromPoint(size.Width);
                        page.Height = XUnit.FromPoint(size.Height);
                    }
                    using (XGraphics gfx = XGraphics.FromPdfPage(page))
                    {
                        renderer.RenderPage(gfx, n);
                    }
                    foreach (DocumentObject obj in renderer.GetDocumentObjectsFromPage(n))
                    {
                        foreach (string name in FindBookmarks(obj))
                        {
                            if (reported.Add(name))
                                config.OnBookmarkCreated(firstPage + n - 1, HttpUtility.HtmlEncode(name));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                config.OnRenderError("Failed to render HTML: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Names of the bookmark fields in a paragraph or in the cells of a table, in order.
        /// </summary>
        private static IEnumerable<string> FindBookmarks(DocumentObject obj)
        {
            var paragraph = obj as Paragraph;
            if (paragraph != null)
            {
                foreach (DocumentObject element in paragraph.Elements)
                {
                    var field = element as BookmarkField;
                    if (field != null)
                        yield return field.Name;
                }
                yield break;
            }
            var table = obj as Table;
            if (table != null)
            {
                for (int r = 0; r < table.Rows.Count; r++)
                    for (int c = 0; c < table.Columns.Count; c++)
                        foreach (DocumentObject element in table[r, c].Elements)
                            foreach (string name in FindBookmarks(element))
                                yield return name;
            }
        }
    }
}
