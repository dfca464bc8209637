/*
 * Builds one PDF from a DocumentDescription by appending the pages of each content part, in order,
 * to a single output document, then drawing footers, resolving links, joining form fields,
 * applying security and saving to the target path. Plain-text parts go through a small bracket
 * markup parser (CreateParagraphs) into MigraDoc paragraphs. HTML parts are rendered by
 * HtmlRenderer into a temporary PDF whose pages are then copied in, and external PDFs or single
 * template pages are copied directly. A running 1-based page counter is shared by every branch and
 * sets each part's FirstPage and exclusive LastPage, which the footer pass later uses to fill {p},
 * {n} and date placeholders. Template form fields are filled on a modified copy saved to a temp
 * file, and the collected temp files are deleted after the output is saved.
 */
using Zennonix.PdfDocDescription.TextProperties;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.AcroForms;
using PdfSharpCore.Pdf.Annotations;
using PdfSharpCore.Pdf.IO;
using TheArtOfDev.HtmlRenderer.Core;
using TheArtOfDev.HtmlRenderer.PdfSharp;
using Font = MigraDocCore.DocumentObjectModel.Font;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using Paragraph = MigraDocCore.DocumentObjectModel.Paragraph;
using PageOrientation = PdfSharpCore.PageOrientation;
using PdfSharp = PdfSharpCore;
using HttpUtility = System.Web.HttpUtility;

namespace Zennonix.PdfDocDescription
{
    /// <summary>
    /// Wraps one DocumentDescription; Render does all the work, and the private helpers parse the
    /// bracket markup, apply styles and fill form fields.
    /// </summary>
    public class DocumentWriter
    {
        /// <summary>
        /// Used for any HTML page margin whose value is 0, so a margin of exactly 0 cannot be
        /// requested: it becomes 20.
        /// </summary>
        private const int defaultMargin = 20;
        private readonly DocumentDescription docDescription;
        /// <summary>
        /// Starting format of every paragraph: Arial 12, left aligned. It is cloned per paragraph
        /// so edits to one paragraph never reach the others, and ApplyStyle replaces it wholesale
        /// when a style is active.
        /// </summary>
        private readonly ParagraphFormat defaultFormat;

        static DocumentWriter()
        {
            // The static constructor runs once, before the first DocumentWriter is created, so
            // SystemFontResolver is registered before any rendering happens.
            SystemFontResolver.Register();
        }

        public DocumentWriter(DocumentDescription description)
        {
            // Rejected here so that every later use of docDescription can assume it is set.
            if (description == null) throw new ArgumentNullException("description");
            docDescription = description;
            defaultFormat = new ParagraphFormat { Alignment = ParagraphAlignment.Left, Font = { Name = "Arial", Size = 12 } };
        }

        /// <summary>
        /// Overwrites targetPath. renderError receives only the HTML renderer's errors, as message
        /// and exception, and may be null.
        /// </summary>
        public void Render(string targetPath, Action<string, Exception> renderError)
        {
            // Stays null when the description has no template; every template use below checks for
            // null first.
            PdfDocument templateDoc = null;
            var pdfOutput = new PdfDocument();
            var tempDocs = new List<string>();
            var templatePath = docDescription.TemplatePath;
            // The 1-based number the next output page will get. Each branch increments it once per
            // page it adds to pdfOutput.
            var pageCount = 1;
            if (!string.IsNullOrEmpty(docDescription.TemplatePath))
            {

                // This first Import-mode open only reads the field list; templateDoc is opened
                // again below from whichever path ends up in templatePath.
                templateDoc = PdfReader.Open(docDescription.TemplatePath, PdfDocumentOpenMode.Import);
                if (docDescription.FieldMaps.Any())
                {
                    PdfAcroForm form = templateDoc.AcroForm;
                    // The filled copy is made only when the form actually has named fields;
                    // otherwise templatePath stays the original template.
                    if (form != null && form.Fields.Names.Length > 0)
                    {
                        // The form is edited on the template itself, opened for modification and
                        // saved to a temp file: pages copied into a new document would not carry
                        // the catalog's /AcroForm.
                        templatePath = Path.GetTempFileName();
                        // Modify mode is needed to change field values; Import mode only allows
                        // copying pages.
                        var tempDoc = PdfReader.Open(docDescription.TemplatePath, PdfDocumentOpenMode.Modify);
                        form = tempDoc.AcroForm;
                        // SecureOutput doubles as the flatten flag, so secured output gets its
                        // fields flattened into page content at this stage.
                        FillFormFields(form, docDescription.SecureOutput);
                        // The temporary copy is saved with an owner password and with modify,
                        // form-fill and annotation permissions turned off.
                        tempDoc.SecuritySettings.OwnerPassword = "tmp";
                        tempDoc.SecuritySettings.PermitModifyDocument = false;
                        tempDoc.SecuritySettings.PermitFormsFill = false;
                        tempDoc.SecuritySettings.PermitAnnotations = false;
                        tempDoc.Save(templatePath);
                        // Recorded so the copy is deleted after the final save.
                        tempDocs.Add(templatePath);
                    }
                }
            }
            // Pages can only be copied out of a document opened in Import mode, so the template,
            // or its filled copy, is reopened that way.
            if (!string.IsNullOrEmpty(templatePath))
                templateDoc = PdfReader.Open(templatePath, PdfDocumentOpenMode.Import);
            // Reset for each part; tells whether a header paragraph already took the part's
            // bookmark.
            bool bookmarkCreated;
            foreach (DocumentContent content in docDescription.Contents)
            {
                // A fresh MigraDoc document per part. StartingNumber makes page-number fields
                // inside it count from this part's first output page instead of 1.
                Document doc1 = new Document();
                doc1.DefaultPageSetup.StartingNumber = pageCount;
                bookmarkCreated = false;
                if (!string.IsNullOrEmpty(content.TextContent))
                {
                    if (content.ContentType == TextContentType.Text)
                    {
                        // Text parts are laid out by MigraDoc in one section and only turned into
                        // output pages in the render loop after the branches.
                        Section sec1 = doc1.AddSection();
                        if (!string.IsNullOrEmpty(content.Header))
                        {
                            CreateParagraphs(content.Header, (String text, Paragraph p, ParagraphStyle styled) =>
                            {
                                // Header lines with no style token get the default heading look:
                                // centered, 16 pt, 24 pt of space after.
                                if (styled == null)
                                {
                                    p.Format.Alignment = ParagraphAlignment.Center;
                                    p.Format.Font.Size = 16;
                                    p.Format.SpaceAfter = 24;
                                }
                                // Every header paragraph receives the part's bookmark at outline
                                // level 1, and the flag stops the fallback below from adding
                                // another.
                                if (!string.IsNullOrEmpty(content.BookmarkName))
                                {
                                    p.Format.OutlineLevel = OutlineLevel.Level1;
                                    p.AddBookmark(content.BookmarkName);
                                    bookmarkCreated = true;
                                }
                                sec1.Add(p);
                            });
                        }
                        if (!bookmarkCreated && !string.IsNullOrEmpty(content.BookmarkName))
                        {
                            //if no header we need to add an empty paragraph to attach the bookmark to
                            //otherwise the bookmark will point ot the previous page
                            var emptyParagraph = sec1.AddParagraph();
                            emptyParagraph.Format.OutlineLevel = OutlineLevel.Level1;
                            emptyParagraph.AddBookmark(content.BookmarkName);

                            // The text keeps the paragraph from being empty, while the 0.01 pt
                            // font and the negative space keep it practically invisible and stop
                            // it from pushing the body down.
                            emptyParagraph.Format.Font.Size = 0.01;
                            emptyParagraph.Format.SpaceBefore = -1;
                            emptyParagraph.AddText(content.BookmarkName);
                        }

                        // Body lines become paragraphs in order. Empty lines produce no paragraph,
                        // because CreateParagraphs only hands on paragraphs that have elements.
                        foreach (var p in CreateParagraphs(content.TextContent))
                            sec1.Add(p);
                        // No page has been added for this part yet, so its first page is the
                        // current counter.
                        content.FirstPage = pageCount;
                    }
                    else if (content.ContentType == TextContentType.Html)
                    {
                        // Each handler is assigned once and reused, so a config never gets the
                        // same lambda twice.
                        EventHandler<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlRenderErrorEventArgs> renderErrorHandler1 = null;
                        EventHandler<TheArtOfDev.HtmlRenderer.Core.Entities.HtmlRenderErrorEventArgs> renderErrorHandler2 = null;
                        EventHandler<BookmarkEventArgs> bookmarkCreatedHandler1 = null;
                        EventHandler<BookmarkEventArgs> bookmarkCreatedHandler2 = null;
                        // In-memory target for HtmlRenderer; it is saved and reopened below before
                        // its pages can be copied.
                        PdfDocument renderedDoc = new PdfDocument();
                        string html = content.TextContent;
                        // Filled by the renderer's BookmarkCreated events: page number to the
                        // HTML-decoded bookmark names found on that page.
                        Dictionary<int, List<string>> bookmarks = new Dictionary<int, List<string>>();
                        if (!string.IsNullOrEmpty(content.Header))
                        {
                            // pos moves past each inserted heading, so a two-line header becomes
                            // two h1 elements in their original order, placed ahead of the HTML
                            // body.
                            int pos = 0;
                            CreateParagraphs(content.Header, (String text, Paragraph p, ParagraphStyle paragStyle) =>
                            {
                                // The header text is HTML-encoded so that markup characters in it
                                // show as text; the paragraph's style becomes the inline CSS.
                                var start = string.Format("<h1 style='{0}'>{1}</h1>", StyleUtil.ParagraphStyleToHtmlStyle(paragStyle), HttpUtility.HtmlEncode(text));

                                html = html.Insert(pos, start);
                                pos += start.Length;
                            });
                        }
                        // The template page is used only when TemplatePageIndex is 1-based and
                        // within range; otherwise the HTML is laid out on portrait A4.
                        if (templateDoc != null && content.TemplatePageIndex > 0 && content.TemplatePageIndex <= templateDoc.PageCount)
                        {
                            var page = templateDoc.Pages[content.TemplatePageIndex - 1];
                            // Page size and orientation come from the template page, and each
                            // margin left at 0 falls back to defaultMargin.
                            var config = new PdfGenerateConfig
                            {
                                PageSize = page.Size,
                                PageOrientation = page.Orientation,
                                MarginBottom = content.MarginBottom == 0 ? defaultMargin : content.MarginBottom,
                                MarginLeft = content.MarginLeft == 0 ? defaultMargin : content.MarginLeft,
                                MarginRight = content.MarginRight == 0 ? defaultMargin : content.MarginRight,
                                MarginTop = content.MarginTop == 0 ? defaultMargin : content.MarginTop
                            };
                            // Forwards the renderer's error message and exception to the caller's
                            // callback, when one was given.
                            config.RenderError += renderErrorHandler1 ?? (renderErrorHandler1 = (object sender, TheArtOfDev.HtmlRenderer.Core.Entities.HtmlRenderErrorEventArgs args) =>
                            {
                                if(renderError != null)
                                    renderError(args.Message, args.Exception);
                            });
                            config.BookmarkCreated += bookmarkCreatedHandler1 ?? (bookmarkCreatedHandler1 = (object sender, BookmarkEventArgs args) =>
                            {
                                // Several bookmarks can land on the same page, so each page keeps
                                // a list.
                                if (!bookmarks.ContainsKey(args.PageNumber))
                                    bookmarks.Add(args.PageNumber, new List<string>());
                                bookmarks[args.PageNumber].Add(HttpUtility.HtmlDecode(args.BookmarkName));
                            });
                            config.ImageLoad += (object sender, TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs args) =>
                                {
                                    // Only logs the image source to the console; the event
                                    // arguments are left unchanged.
                                    Console.WriteLine("Attempt to load image from '{0}'", args.Src);
                                };
                            // A template page whose size matches no named paper size is rendered
                            // with its exact width and height.
                            if (config.PageSize == PdfSharp.PageSize.Undefined)
                                config.ManualPageSize = new XSize(page.Width, page.Height);
                            // The template document and its zero-based page index go to the
                            // renderer along with the HTML and the config.
                            PdfGenerator.AddPdfPages(renderedDoc, templateDoc, content.TemplatePageIndex - 1, html, config);
                        }
                        else
                        {
                            // Without a usable template page, the same margin fallback applies on
                            // portrait A4.
                            var config = new PdfGenerateConfig
                            {
                                PageSize = PdfSharp.PageSize.A4,
                                PageOrientation = PdfSharp.PageOrientation.Portrait,
                                MarginBottom = content.MarginBottom == 0 ? defaultMargin : content.MarginBottom,
                                MarginLeft = content.MarginLeft == 0 ? defaultMargin : content.MarginLeft,
                                MarginRight = content.MarginRight == 0 ? defaultMargin : content.MarginRight,
                                MarginTop = content.MarginTop == 0 ? defaultMargin : content.MarginTop
                            };
                            config.RenderError += renderErrorHandler2 ?? (renderErrorHandler2 = (object sender, TheArtOfDev.HtmlRenderer.Core.Entities.HtmlRenderErrorEventArgs args) =>
                            {
                                if(renderError != null)
                                    renderError(args.Message, args.Exception);
                            });
                            config.BookmarkCreated += bookmarkCreatedHandler2 ?? (bookmarkCreatedHandler2 = (object sender, BookmarkEventArgs args) =>
                                {
                                    if (!bookmarks.ContainsKey(args.PageNumber))
                                        bookmarks.Add(args.PageNumber, new List<string>());
                                    bookmarks[args.PageNumber].Add(HttpUtility.HtmlDecode(args.BookmarkName));
                                });
                            // Renders the HTML into renderedDoc without a template page.
                            PdfGenerator.AddPdfPages(renderedDoc, html, config);
                        }
                        var directory = Path.GetTempPath();
                        // The name comes from the current tick count, so each rendered part gets
                        // its own file in the temp directory.
                        var renderedPath = Path.Combine(directory, DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture) + ".pdf");
                        renderedDoc.Save(renderedPath);
                        tempDocs.Add(renderedPath);
                        // Reopened in Import mode because pages can only be copied into pdfOutput
                        // from an imported document.
                        renderedDoc = PdfReader.Open(renderedPath, PdfDocumentOpenMode.Import);
                        content.FirstPage = pageCount;
                        Section headerSection = null;
                        // The part's bookmark is a hidden paragraph in its own section, drawn over
                        // the first copied page, because the HTML pages are not laid out by
                        // MigraDoc.
                        if (!string.IsNullOrEmpty(content.BookmarkName))
                        {
                            headerSection = doc1.AddSection();
                            Paragraph bookmarkParagraph = headerSection.AddParagraph();
                            bookmarkParagraph.Format.OutlineLevel = OutlineLevel.Level1;
                            bookmarkParagraph.AddBookmark(content.BookmarkName);
                            bookmarkParagraph.AddText(content.BookmarkName);
                            bookmarkParagraph.Format.Font.Size = 0.01;
                            bookmarkParagraph.Format.SpaceBefore = -1;
                        }
                        // Captured before the loop because pageCount advances with every copied
                        // page; it is the output number of renderedDoc's first page.
                        var pageOffset = pageCount;
                        for (int i = 0, len = renderedDoc.PageCount; i < len; ++i)
                        {
                            var page = renderedDoc.Pages[i];
                            // Links that point inside renderedDoc are rewritten before the page is
                            // copied, so that they target output page numbers.
                            FixLinkAnnotations(page, renderedDoc, pageOffset);
                            PdfPage p = pdfOutput.AddPage(page);
                            // The first page takes the part's own bookmark. Bookmarks collected
                            // for index 0 are only drawn when the part has no bookmark name.
                            if (headerSection != null && i == 0)
                            {
                                // Page 1 of the bookmark document is drawn over the copied page.
                                // doc1 is then replaced so the render loop after the branches does
                                // not output the bookmark section again as a page of its own.
                                DocumentRenderer headerRenderer = new DocumentRenderer(doc1);
                                headerRenderer.PrepareDocument();
                                using (XGraphics gfx = XGraphics.FromPdfPage(p))
                                {
                                    headerRenderer.RenderPage(gfx, 1);
                                }
                                // The named destination is what [>name] links resolve to once all
                                // pages are in place.
                                pdfOutput.Internals.Catalog.AddNamedDestination(content.BookmarkName, p);
                                doc1 = new Document();
                            }
                            else if (bookmarks.ContainsKey(i))
                            {
                                // Keys from the renderer's events are compared with the zero-based
                                // page index i. Each bookmark on this page gets a hidden outline
                                // paragraph and a named destination, then all of them are drawn in
                                // one pass.
                                headerSection = doc1.AddSection();
                                foreach (var bookmark in bookmarks[i])
                                {
                                    Paragraph bookmarkParagraph = headerSection.AddParagraph();
                                    bookmarkParagraph.Format.OutlineLevel = OutlineLevel.Level1;
                                    bookmarkParagraph.AddBookmark(bookmark);
                                    bookmarkParagraph.AddText(bookmark);
                                    bookmarkParagraph.Format.Font.Size = 0.01;
                                    bookmarkParagraph.Format.SpaceBefore = -1;
                                    pdfOutput.Internals.Catalog.AddNamedDestination(bookmark, p);
                                }
                                DocumentRenderer headerRenderer = new DocumentRenderer(doc1);
                                headerRenderer.PrepareDocument();
                                using (XGraphics gfx = XGraphics.FromPdfPage(p))
                                {
                                    headerRenderer.RenderPage(gfx, 1);
                                }
                                // Reset so that later pages and the render loop start from an
                                // empty document.
                                doc1 = new Document();
                            }
                            // One output page per rendered HTML page.
                            pageCount++;
                        }

                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(content.ExternalDocumentPath))
                    {
                        // External documents have no text content, so their first page is the
                        // current counter.
                        content.FirstPage = pageCount;
                        Section headerSection = null;
                        if (!string.IsNullOrEmpty(content.BookmarkName))
                        {
                            headerSection = doc1.AddSection();
                            Paragraph bookmarkParagraph = headerSection.AddParagraph();
                            bookmarkParagraph.Format.OutlineLevel = OutlineLevel.Level1;
                            bookmarkParagraph.AddBookmark(content.BookmarkName);
                            bookmarkParagraph.AddText(content.BookmarkName);
                            bookmarkParagraph.Format.Font.Size = 0.01;
                            bookmarkParagraph.Format.SpaceBefore = -1;
                        }
                        // Opened in Import mode so its pages can be copied, and disposed once the
                        // last page has been copied.
                        using (PdfDocument externalDoc = PdfReader.Open(content.ExternalDocumentPath, PdfDocumentOpenMode.Import))
                        {
                            for (int i = externalDoc.PageCount, j = 0; j < i; j++)
                            {
                                var page = externalDoc.Pages[j];
                                PdfPage p = pdfOutput.AddPage(page);
                                // Only the first copied page carries the part's hidden bookmark
                                // and its named destination.
                                if (headerSection != null && j == 0)
                                {
                                    DocumentRenderer headerRenderer = new DocumentRenderer(doc1);
                                    headerRenderer.PrepareDocument();
                                    using (XGraphics gfx = XGraphics.FromPdfPage(p))
                                    {
                                        headerRenderer.RenderPage(gfx, 1);
                                    }
                                    pdfOutput.Internals.Catalog.AddNamedDestination(content.BookmarkName, p);
                                    doc1 = new Document();
                                }
                                pageCount++;
                            }
                        }
                    }
                    else if (content.TemplatePageIndex > 0 && templateDoc != null)
                    {
                        // Handles a part that is a single template page with no text content of
                        // its own; its range of TemplatePageIndex is not checked here.
                        content.FirstPage = pageCount;
                        Section headerSection = null;
                        if (!string.IsNullOrEmpty(content.BookmarkName))
                        {
                            headerSection = doc1.AddSection();
                            Paragraph bookmarkParagraph = headerSection.AddParagraph();
                            bookmarkParagraph.Format.OutlineLevel = OutlineLevel.Level1;
                            bookmarkParagraph.AddBookmark(content.BookmarkName);
                            bookmarkParagraph.AddText(content.BookmarkName);
                            bookmarkParagraph.Format.Font.Size = 0.01;
                            bookmarkParagraph.Format.SpaceBefore = -1;
                        }
                        // TemplatePageIndex is 1-based, hence the minus one.
                        var externalPage = pdfOutput.AddPage(templateDoc.Pages[content.TemplatePageIndex - 1]);
                        if (headerSection != null)
                        {
                            DocumentRenderer headerRenderer = new DocumentRenderer(doc1);
                            headerRenderer.PrepareDocument();
                            using (XGraphics gfx = XGraphics.FromPdfPage(externalPage))
                            {
                                headerRenderer.RenderPage(gfx, 1);
                            }
                            pdfOutput.Internals.Catalog.AddNamedDestination(content.BookmarkName, externalPage);
                            doc1 = new Document();
                        }
                        pageCount++;
                    }
                }
                //now render the differente pages
                var renderer = new DocumentRenderer(doc1);
                // For text parts doc1 holds the laid-out body. The copying branches replace doc1
                // with a new Document each time they draw it onto a page.
                renderer.PrepareDocument();


                // Each page MigraDoc formatted becomes one new output page.
                for (int i = renderer.FormattedDocument.PageCount, j = 0; j < i; ++j)
                {

                    PdfPage p;
                    // For a text part with a template page, every formatted page is drawn on top
                    // of a copy of that template page instead of a blank page.
                    if (templateDoc != null && !string.IsNullOrEmpty(content.TextContent) && content.TemplatePageIndex > 0)
                    {
                        var page = templateDoc.Pages[content.TemplatePageIndex - 1];
                        p = pdfOutput.AddPage(page);
                    }
                    else
                        p = pdfOutput.AddPage();

                    using (XGraphics gfx = XGraphics.FromPdfPage(p))
                    {
                        // RenderPage counts pages from 1, hence j + 1.
                        renderer.RenderPage(gfx, j + 1);
                    }
                    // The named destination points at the part's first MigraDoc page, so links to
                    // the bookmark land there.
                    if (j == 0 && !string.IsNullOrEmpty(content.BookmarkName))
                    {
                        pdfOutput.Internals.Catalog.AddNamedDestination(content.BookmarkName, p);
                    }
                    pageCount++;
                }
                // LastPage is exclusive: a first part of 3 pages gets FirstPage 1 and LastPage 4,
                // and the next part starts at 4.
                content.LastPage = pageCount;

            }

            // pageCount is one past the last page, so 12 pages leave it at 13 and give a total of
            // 12.
            var totalPages = pageCount - 1;
            Placeholders globalPlaceholders = new Placeholders();
            // The built-in placeholders are n (total pages), ld (local time) and ud (UTC time),
            // formatted with the description's culture.
            globalPlaceholders.Add("n", totalPages.ToString(docDescription.CultureInfo.NumberFormat));
            globalPlaceholders.Add("ld", DateTime.Now.ToString(docDescription.CultureInfo.DateTimeFormat));
            globalPlaceholders.Add("ud", DateTime.UtcNow.ToString(docDescription.CultureInfo.DateTimeFormat));
            foreach (var f in docDescription.FieldMaps)
            {
                // The page count and date placeholders keep their system values, and the first
                // field map wins for a repeated name.
                if (!string.IsNullOrEmpty(f.SystemFieldName) && !globalPlaceholders.ContainsKey(f.SystemFieldName))
                    globalPlaceholders.Add(f.SystemFieldName, f.Value);
            }

            foreach (var content in docDescription.Contents)
            {
                if (!string.IsNullOrEmpty(content.PageFooter))
                {
                    // Runs over the part's pages using its inclusive FirstPage and exclusive
                    // LastPage.
                    for (int i = content.FirstPage; i < content.LastPage; i++)
                    {
                        // p is overwritten for each page, so one footer template yields, for
                        // example, 3, 4 and 5 on a part spanning pages 3 to 5.
                        globalPlaceholders["p"] = i.ToString(docDescription.CultureInfo);
                        string input = content.PageFooter;
                        input = ReplacePlaceholders(input, globalPlaceholders);

                        var doc = new Document();
                        // The footer is laid out on the size of the page it is drawn on.
                        var pageSetup = doc.DefaultPageSetup.Clone();
                        // i is the 1-based page number, so the zero-based page list is read at i -
                        // 1.
                        pageSetup.PageWidth = Unit.FromPoint(pdfOutput.Pages[i - 1].Width.Point);
                        pageSetup.PageHeight = Unit.FromPoint(pdfOutput.Pages[i - 1].Height.Point);
                        // With Portrait, the width and height copied from the page are used as
                        // they are, including for landscape pages.
                        pageSetup.Orientation = MigraDocCore.DocumentObjectModel.Orientation.Portrait;
                        var footer = new HeaderFooter();
                        //document header/footer wouldn't work due to respecting margins.
                        var textFrame = footer.AddTextFrame();
                        textFrame.Width = pageSetup.PageWidth;
                        // The negative left margin moves the frame out of the page's left margin
                        // to 4 points from the edge; the right margin adds 4 points to the page's
                        // right margin.
                        textFrame.MarginLeft = -pageSetup.LeftMargin + 4;
                        textFrame.MarginRight = pageSetup.RightMargin + 4;
                        //assume single paragraph
                        foreach (var p in CreateParagraphs(input))
                        {
                            textFrame.Add(p);
                            textFrame.WrapFormat.DistanceRight = p.Format.RightIndent;
                            // Lifts the footer by the paragraph's spacing: a 12 pt font with no
                            // space after gives 12 / 2 - 8 + 0 = -2 points.
                            textFrame.WrapFormat.DistanceBottom = Unit.FromPoint((float)p.Format.Font.Size / 2 - 8 + p.Format.SpaceAfter);
                            break;
                        }
                        Section section = doc.AddSection();
                        section.Footers.Primary = footer;
                        // The negative footer distance moves the footer down by the bottom margin,
                        // so it sits in the margin area.
                        pageSetup.FooterDistance = -(float)pageSetup.BottomMargin;
                        section.PageSetup = pageSetup;

                        var renderer = new DocumentRenderer(doc);
                        renderer.PrepareDocument();

                        // The footer is drawn over whatever content the page already has.
                        using (XGraphics gfx = XGraphics.FromPdfPage(pdfOutput.Pages[i - 1]))
                        {
                            renderer.RenderPage(gfx, 1);
                        }
                    }
                }
            }
            // [>name] links reach their targets through the named destinations.
            pdfOutput = pdfOutput.ResolveNamedLinks();
            // The template's AcroForm is joined into the output so its fields carry over into the
            // final document.
            if (templateDoc != null)
                pdfOutput.JoinFormFields(templateDoc.AcroForm);
            if (docDescription.SecureOutput)
            {
                // Secured output has its form fields flattened into page content before
                // permissions are set.
                if (pdfOutput.AcroForm != null)
                    pdfOutput.AcroForm.Flatten();

                // Without a configured owner password, a random GUID in "N" form (32 hex digits)
                // is used, so the password is unknown to everyone.
                pdfOutput.SecuritySettings.OwnerPassword = string.IsNullOrEmpty(docDescription.OwnerPassword) ? Guid.NewGuid().ToString("N") : docDescription.OwnerPassword;
                // The user password is optional; without it the document opens without a prompt.
                if (!string.IsNullOrEmpty(docDescription.UserPassword))
                    pdfOutput.SecuritySettings.UserPassword = docDescription.UserPassword;
                pdfOutput.SecuritySettings.PermitModifyDocument = false;
                pdfOutput.SecuritySettings.PermitFormsFill = false;
                pdfOutput.SecuritySettings.PermitAnnotations = false;
            }
            else if (pdfOutput.AcroForm != null)
            {
                // NeedAppearances asks PDF viewers to generate field appearances from the field
                // values, since values set in code may have none.
                pdfOutput.AcroForm.Elements["/NeedAppearances"] = new PdfBoolean(true);
            }
            // FileMode.Create overwrites an existing file, and FileShare.None holds the file
            // exclusively while saving.
            using (FileStream fs = new FileStream(targetPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                pdfOutput.Save(fs);
            }
            foreach (var tmpDoc in tempDocs)
            {
                // Delete failures are ignored, so a locked temp file is left behind without ending
                // the render.
                try { File.Delete(tmpDoc); }
                catch { };
            }
        }

        /// <summary>
        /// Rewrites link annotations on an imported page whose /Dest names a page of doc, turning
        /// them into document links to that page's output number.
        /// </summary>
        private void FixLinkAnnotations(PdfPage page, PdfDocument doc, int pageOffset)
        {
            for (int j = 0; j < page.Annotations.Count; j++)
            {
                PdfAnnotation annotation = page.Annotations[j];
                string subtype = annotation.Elements.GetString(PdfAnnotation.Keys.Subtype);
                if (subtype == "/Link")
                {
                    // Only explicit destination arrays are handled; their first element is the
                    // target page reference.
                    PdfArray destination = annotation.Elements.GetArray("/Dest");
                    PdfRectangle rect = annotation.Elements.GetRectangle(PdfAnnotation.Keys.Rect);
                    if (destination != null && rect != null && destination.Elements.Count > 0)
                    {
                        PdfSharp.Pdf.Advanced.PdfReference pageRef = destination.Elements.GetReference(0);
                        // The target page's zero-based index in doc is found by matching its
                        // reference.
                        for (int l = 0; l < doc.PageCount; l++)
                        {
                            if (doc.Pages[l].Reference == pageRef)
                            {
                                // With pageOffset 5, a link to doc's page index 2 becomes a link
                                // to output page 7.
                                page.Annotations.Elements[j] = (PdfLinkAnnotation.CreateDocumentLink(rect, l + pageOffset));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes each mapping's value into the first matching field, marks that field read-only,
        /// and flattens the whole form when asked.
        /// </summary>
        private void FillFormFields(PdfAcroForm form, bool flatten)
        {
            foreach (var mapping in docDescription.FieldMaps)
            {
                // Mappings with no document field name or an empty value are skipped.
                if (!string.IsNullOrEmpty(mapping.DocumentFieldName) && !string.IsNullOrEmpty(mapping.Value))
                {
                    PdfAcroField field = null;
                    // Only top-level names are listed here; FindField descends into child fields
                    // for each of them.
                    for (int i = 0; i < form.Fields.Names.Length; i++)
                    {
                        field = FindField(mapping.DocumentFieldName, form.Fields[form.Fields.Names[i]]);
                        if (field != null)
                        {
                            // Values are written as PDF strings, whatever the field type.
                            field.Value = new PdfString(mapping.Value);
                            field.ReadOnly = true;
                            break;
                        }
                    }
                    // field is still null after the loop only when no top-level field, nor any of
                    // its kids, matched.
                    if (field == null)
                        Console.WriteLine("Document Field '{0}' does not exist in the document", mapping.DocumentFieldName);
                }
            }
            if (flatten)
                form.Flatten();
        }

        /// <summary>
        /// Depth-first search from one field, or from a reference to one, returning the first field
        /// whose name matches.
        /// </summary>
        private static PdfAcroField FindField(string fieldName, PdfItem startItem)
        {
            // Items that are neither a field nor a reference resolving to a field end the search
            // on this branch.
            var formField = startItem as PdfAcroField ?? ((startItem is PdfSharp.Pdf.Advanced.PdfReference)
                ? ((PdfSharp.Pdf.Advanced.PdfReference)startItem).Value as PdfAcroField : null);
            if (formField == null)
                return null;

            // Matches either the field's own partial name or its fully qualified name, so both "b"
            // and "a.b" find the same child field.
            if (formField.Name == fieldName || formField.FullyQualifiedName() == fieldName)
                return formField;

            if (formField.HasKids)
            {
                // Kids are searched in order, so the first match in depth-first order wins.
                for (int k = 0; k < formField.Fields.Count(); ++k)
                {
                    var kid = formField.Fields[k];

                    var kidField = FindField(fieldName, kid);
                    if (kidField != null)
                        return kidField;
                }
            }
            return null;
        }

        /// <summary>
        /// text is the paragraph's plain text without tokens, and style is the style active when
        /// the paragraph was handed on.
        /// </summary>
        private delegate void ParagraphCallback(String text, Paragraph paragraph, ParagraphStyle style);

        /// <summary>
        /// Parses bracket markup line by line: [name] switches the style, [.] or [.name] ends the
        /// paragraph, [&gt;name] adds a link, and [[] or []] give literal brackets. With style b,
        /// "Hello [b]world[.]Next" hands on "Hello world" with style b, then "Next" with the style
        /// looked up under ".", which is none unless a style has that name.
        /// </summary>
        private void CreateParagraphs(string input, ParagraphCallback callback)
        {
            // Declared outside the line loop, so a style switched on in one line stays active for
            // the following lines.
            ParagraphStyle styled = null;
            // Carriage returns are dropped before splitting on newlines, so both CRLF and LF input
            // give the same lines.
            string[] paras = input.Replace("\r", "").Split('\n');

            foreach (var text in paras)
            {
                var sb = new StringBuilder();
                var p = new Paragraph { Format = defaultFormat.Clone() };
                int i = 0;
                while (i < text.Length)
                {
                    // A line without any further '[' is finished in the branch below.
                    var startStyle = text.IndexOf('[', i);
                    if (startStyle < 0)
                    {
                        if (styled != null && styled.Font != null)
                            p.AddFormattedText(text.Substring(i), CreateFont(styled));
                        else
                            p.AddText(text.Substring(i));
                        // The rest of the line is added, the active style's format is applied, and
                        // the paragraph is handed on; p is set to null so the check after the loop
                        // does not hand it on a second time.
                        if (styled != null) ApplyStyle(p, styled);
                        callback(sb + text.Substring(i), p, styled);
                        p = null;
                        break;
                    }
                    // Text before the token is added in the current style's font, if that style
                    // has one.
                    if (startStyle > i)
                    {
                        var substring = text.Substring(i, startStyle - i);
                        if (styled != null && styled.Font != null)
                            p.AddFormattedText(substring, CreateFont(styled));
                        else
                            p.AddText(substring);
                        sb.Append(substring);
                        i = startStyle;
                    }

                    // The bounds check keeps text[i + 2] in range, so a line ending in "[x" falls
                    // through to the ']' search.
                    if (i <= text.Length - 3 && text[i + 2] == ']')
                    {
                        if (text[i + 1] == '[' || text[i + 1] == ']')
                        {
                            var replaceString = text[i + 1].ToString(CultureInfo.InvariantCulture);
                            if (styled != null && styled.Font != null)
                                p.AddFormattedText(replaceString, CreateFont(styled));
                            else
                                p.AddText(replaceString);
                            sb.Append(replaceString);
                            // Skips all three characters of the escape.
                            i += 3;
                            continue;
                        }
                    }
                    // A '[' with no ']' after it anywhere on the line is an error and stops the
                    // whole render.
                    var endStyle = text.IndexOf(']', i);
                    if (endStyle < 0)
                        throw new InvalidOperationException("Text was not in the correct format, missing ']'");

                    var styleName = text.Substring(i + 1, endStyle - i - 1);

                    // The previous style is applied before the switch. Since ApplyStyle replaces
                    // the whole format, the last style applied decides the paragraph's format.
                    if (styled != null)
                        ApplyStyle(p, styled);

                    if (styleName.StartsWith("."))
                    {
                        // The dot is stripped so the rest names the next paragraph's style; "[.]"
                        // alone keeps "." as the name.
                        if (styleName.Length > 1)
                            styleName = styleName.Substring(1);
                        // The paragraph built so far is handed on even when it has no text, and a
                        // new one starts from the default format.
                        callback(sb.ToString(), p, styled);

                        p = new Paragraph { Format = defaultFormat.Clone() };
                        sb.Length = 0;
                    }
                    else if (styleName.StartsWith(">"))
                    {
                        // The target may be in another part, so the link is written as "#name" and
                        // resolved through the named destinations once all pages are there.
                        var link = new Hyperlink { Type = HyperlinkType.Web, Name = "#" + styleName.Substring(1) };
                        // The visible link text is the target name without the '>' prefix.
                        link.AddText(string.Format("{0}", styleName.Substring(1)));
                        p.Add(link);
                        sb.Append(styleName.Substring(1));
                    }
                    // Exact, case-sensitive lookup by name. An unknown name gives null, meaning
                    // default format and font; for link tokens the lookup uses the name with its
                    // '>' prefix.
                    styled = docDescription.Styles.FirstOrDefault(s => s.Name == styleName);
                    i = endStyle + 1;
                }
                // A line that ends in a token still hands on the paragraph it built.
                if (p != null && p.Elements.Count > 0)
                {
                    // Reached when the line ends right after a token; a paragraph with no
                    // elements, such as an empty line's, is dropped.
                    if (styled != null) ApplyStyle(p, styled);
                    callback(sb.ToString(), p, styled);
                }
            }
        }

        /// <summary>
        /// Collects the paragraphs in order and ignores the plain text and style passed with them.
        /// </summary>
        private IEnumerable<Paragraph> CreateParagraphs(string input)
        {
            var paragraphs = new List<Paragraph>();
            CreateParagraphs(input, (String text, Paragraph p, ParagraphStyle styled) =>
            {
                paragraphs.Add(p);
            });
            return paragraphs;
        }

        private void ApplyStyle(Paragraph p, ParagraphStyle style)
        {
            // A new empty format replaces the default, so Arial 12 and left alignment are not kept
            // unless the style sets them again.
            p.Format = new ParagraphFormat();
            uint textColorValue;
            if (style.Font != null)
            {
                if (!string.IsNullOrEmpty(style.Font.Name))
                    p.Format.Font.Name = style.Font.Name;
                // Bold, italic, subscript and superscript are always copied, so a style with a
                // font turns these off unless it sets them.
                p.Format.Font.Bold = style.Font.Bold;
                p.Format.Font.Italic = style.Font.Italic;
                p.Format.Font.Subscript = style.Font.Subscript;
                p.Format.Font.Superscript = style.Font.Superscript;
                if (style.Font.Size > 0)
                    p.Format.Font.Size = style.Font.Size;
                // Colours are hex strings; a value that does not parse leaves the colour unset
                // instead of failing.
                if (!string.IsNullOrEmpty(style.Font.Color) && uint.TryParse(style.Font.Color, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out textColorValue))
                    p.Format.Font.Color = ToColor(style.Font.Color, textColorValue);
            }
            uint backgroundColorValue;
            if (!string.IsNullOrEmpty(style.BackgroundColor) && uint.TryParse(style.BackgroundColor, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out backgroundColorValue))
                p.Format.Shading = new Shading { Color = ToColor(style.BackgroundColor, backgroundColorValue) };
            uint borderColorValue;
            // A border is drawn only when the width is positive and the colour parses.
            if (style.BorderWidth > 0 && uint.TryParse(style.BorderColor, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out borderColorValue))
            {
                var borderColor = ToColor(style.BorderColor, borderColorValue);
                var border = new Border
                {
                    Color = borderColor,
                    Width = style.BorderWidth
                };
                // Each side receives its own clone of the border.
                p.Format.Borders.Left = border.Clone();
                p.Format.Borders.Right = border.Clone();
                p.Format.Borders.Top = border.Clone();
                p.Format.Borders.Bottom = border.Clone();
            }
            // Spacing and indents are only set for positive values; zero or negative values keep
            // the format's defaults.
            if (style.MarginTop > 0)
                p.Format.SpaceBefore = style.MarginTop;
            if (style.MarginBottom > 0)
                p.Format.SpaceAfter = style.MarginBottom;
            if (style.LeftIndent > 0)
                p.Format.LeftIndent = style.LeftIndent;
            if (style.RightIndent > 0)
                p.Format.RightIndent = style.RightIndent;
            if (!string.IsNullOrEmpty(style.TextAlignment))
            {
                // Matched case-insensitively; an unknown alignment name leaves the alignment
                // unset.
                switch (style.TextAlignment.ToLowerInvariant())
                {
                    case "left":
                        p.Format.Alignment = ParagraphAlignment.Left;
                        return;

                    case "right":
                        p.Format.Alignment = ParagraphAlignment.Right;
                        return;

                    case "center":
                        p.Format.Alignment = ParagraphAlignment.Center;
                        return;

                    case "justify":
                        p.Format.Alignment = ParagraphAlignment.Justify;
                        return;
                }
            }
        }

        /// <summary>
        /// Six hex digits (RRGGBB) are opaque; eight carry the alpha as AARRGGBB.
        /// </summary>
        private static Color ToColor(string hex, uint value)
        {
            // "FF0000" parses to 0xFF0000 and gets alpha 0xFF, giving 0xFFFF0000; "80FF0000" has
            // eight digits and is used as it is.
            return new Color(hex.Trim().Length <= 6 ? value | 0xFF000000 : value);
        }

        /// <summary>
        /// Builds the run font for text inside a styled paragraph, using the same font rules as
        /// ApplyStyle but without any paragraph settings.
        /// </summary>
        private Font CreateFont(ParagraphStyle style)
        {
            var font = new Font();
            uint textColorValue;
            if (style.Font != null)
            {
                if (!string.IsNullOrEmpty(style.Font.Name))
                    font.Name = style.Font.Name;
                font.Bold = style.Font.Bold;
                font.Italic = style.Font.Italic;
                font.Subscript = style.Font.Subscript;
                font.Superscript = style.Font.Superscript;
                if (style.Font.Size > 0)
                    font.Size = style.Font.Size;
                if (!string.IsNullOrEmpty(style.Font.Color) && uint.TryParse(style.Font.Color, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out textColorValue))
                    font.Color = ToColor(style.Font.Color, textColorValue);
            }
            return font;
        }

        /// <summary>
        /// Replaces each {name} whose name is known with its value; unknown names are left in the
        /// text and scanning goes on after their closing brace.
        /// </summary>
        private string ReplacePlaceholders(string input, Placeholders placeholders)
        {
            if (string.IsNullOrEmpty(input))
                return input;
            var startPos = 0;
            int openBrace;
            do
            {
                openBrace = input.IndexOf('{', startPos);
                // No more opening braces means the text is finished.
                if (openBrace < 0) return input;
                var closeBrace = input.IndexOf('}', openBrace);
                // An opening brace without a closing one is left as plain text.
                if (closeBrace < 0) return input;
                var placeholderName = input.Substring(openBrace + 1, closeBrace - openBrace - 1);
                // Every occurrence of a known placeholder is replaced at once, and scanning starts
                // again from startPos in the changed text: "Page {p} of {n}" with p = 3 and n = 10
                // becomes "Page 3 of 10".
                if (placeholders.ContainsKey(placeholderName))
                    input = input.Replace("{" + placeholderName + "}", placeholders[placeholderName]);
                else startPos = closeBrace + 1;
            } while (openBrace >= 0);
            return input;
        }
    }
}
