/*
 * Shared helpers for the PDF tests: every file goes into one temp folder fixed when the class is
 * first used, Render writes a DocumentDescription there, Open reads a PDF back with PdfSharpCore,
 * Run and Text call command-line poppler tools, and MakePdf builds input PDFs, optionally with a
 * form field, for templates and external parts.
 */
using System;
using System.Diagnostics;
using System.IO;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using Zennonix.PdfDocDescription;

namespace Enterprise.Tests.PdfDocDescription
{
    /// <summary>
    /// Renders descriptions into a temp folder and reads the result back (PdfSharpCore, poppler).
    /// </summary>
    internal static class PdfTestKit
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "pdfdoc-tests-" + Guid.NewGuid().ToString("N"));

        public static string NewPath(string name)
        {
            Directory.CreateDirectory(Dir);
            // Eight hex characters of a fresh GUID keep names unique; .pdf is always appended,
            // even when callers add another extension.
            return Path.Combine(Dir, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".pdf");
        }

        public static string Render(DocumentDescription dd)
        {
            var path = NewPath("out");
            // The callback given to Render ignores both its arguments.
            new DocumentWriter(dd).Render(path, (m, e) => { });
            return path;
        }

        public static PdfDocument Open(string path)
        {
            return PdfReader.Open(path, PdfDocumentOpenMode.Import);
        }

        /// <summary>
        /// Runs a poppler tool and returns its standard output.
        /// </summary>
        public static string Run(string tool, string args)
        {
            // With UseShellExecute false the tool is started as a plain executable and its
            // standard output can be redirected.
            var psi = new ProcessStartInfo(tool, args) { RedirectStandardOutput = true, UseShellExecute = false };
            using (var p = Process.Start(psi))
            {
                // Output is read to the end before waiting, so a tool with large output cannot
                // stall on a full pipe; the wait is capped at 30 seconds.
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit(30000);
                return output;
            }
        }

        public static string Text(string path)
        {
            // -layout keeps the page's visual arrangement and "-" sends the text to standard
            // output.
            return Run("pdftotext", "-layout \"" + path + "\" -");
        }

        /// <summary>
        /// A PDF with one page per text; the first page carries the text field Customer.Name
        /// (a parent field with one widget kid).
        /// </summary>
        public static string MakePdf(bool withField, params string[] pageTexts)
        {
            // DocumentWriter sets the font resolver, which must happen before the first font use.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DocumentWriter).TypeHandle);
            var doc = new PdfDocument();
            foreach (var text in pageTexts)
            {
                var page = doc.AddPage();
                using (var gfx = XGraphics.FromPdfPage(page))
                    gfx.DrawString(text, new XFont("Arial", 14), XBrushes.Black, 60, 80);
            }
            // Needs at least one page text, since the field goes on page 0.
            if (withField)
            {
                var page = doc.Pages[0];
                var parent = new PdfDictionary(doc);
                // Added to the document's internals so it becomes an indirect object and has a
                // Reference.
                doc.Internals.AddObject(parent);
                // The field is split into a parent named Customer holding the field type and a
                // widget kid named Name, so PDF joins them into the fully qualified name
                // Customer.Name.
                parent.Elements["/T"] = new PdfString("Customer");
                parent.Elements["/FT"] = new PdfName("/Tx");
                var widget = new PdfDictionary(doc);
                doc.Internals.AddObject(widget);
                widget.Elements["/Type"] = new PdfName("/Annot");
                widget.Elements["/Subtype"] = new PdfName("/Widget");
                widget.Elements["/T"] = new PdfString("Name");
                widget.Elements["/Rect"] = new PdfRectangle(new XPoint(60, 600), new XPoint(360, 620));
                widget.Elements["/DA"] = new PdfString("/Helv 12 Tf 0 g");
                // The widget links up to its parent and its page, and is listed both in the
                // parent's /Kids and in the page's /Annots.
                widget.Elements["/Parent"] = parent.Reference;
                widget.Elements["/P"] = page.Reference;
                var kids = new PdfArray(doc);
                kids.Elements.Add(widget.Reference);
                parent.Elements["/Kids"] = kids;
                var annots = new PdfArray(doc);
                annots.Elements.Add(widget.Reference);
                page.Elements["/Annots"] = annots;
                var form = new PdfDictionary(doc);
                doc.Internals.AddObject(form);
                var fields = new PdfArray(doc);
                // AcroForm lists only the parent; the widget is reached through /Kids.
                fields.Elements.Add(parent.Reference);
                form.Elements["/Fields"] = fields;
                form.Elements["/DA"] = new PdfString("/Helv 0 Tf 0 g");
                doc.Internals.Catalog.Elements["/AcroForm"] = form.Reference;
            }
            var path = NewPath("in");
            doc.Save(path);
            return path;
        }
    }
}
