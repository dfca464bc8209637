/*
 * Extension methods that edit the PDF object tree directly where PdfSharpCore has no API for it: a
 * named-destination name tree, "#name" links rewritten to named destinations, an /AcroForm rebuilt
 * from imported widgets, dotted field names, and form flattening. ResolveNamedLinks returns a new
 * document, so later edits must go to that document and not to the one passed in. Flatten walks
 * the field tree through FlattenField, which carries /FT and /V down from parent fields. For each
 * terminal field it finds the owning page by reference identity, paints either the text value or
 * the normal appearance onto that page, and then drops the widget from /Annots.
 * SystemFontResolver, once Register has run, maps common family names to Liberation fonts for all
 * PdfSharpCore text, including the Arial text DrawText paints.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.AcroForms;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;

namespace Zennonix.PdfDocDescription
{
    /// <summary>
    /// PDF operations DocumentWriter uses that PdfSharpCore does not offer: named destinations,
    /// form flattening and fully qualified field names.
    /// </summary>
    internal static class PdfSharpCoreCompat
    {
        /// <summary>
        /// Adds (or replaces) the named destination name in the catalog's /Names /Dests name tree,
        /// pointing at the top of page.
        /// </summary>
        public static void AddNamedDestination(this PdfCatalog catalog, string name, PdfPage page)
        {
            // /Names and /Dests are created on demand as direct dictionaries inside their parents,
            // so an existing catalog is extended rather than replaced.
            var names = catalog.Elements.GetDictionary("/Names");
            if (names == null)
            {
                names = new PdfDictionary();
                catalog.Elements["/Names"] = names;
            }
            var dests = names.Elements.GetDictionary("/Dests");
            if (dests == null)
            {
                dests = new PdfDictionary();
                names.Elements["/Dests"] = dests;
            }
            // Existing key/value pairs are kept except one whose key equals name, so calling this
            // twice with the same name leaves a single entry pointing at the later page.
            var pairs = new List<KeyValuePair<string, PdfItem>>();
            var array = dests.Elements.GetArray("/Names");
            if (array != null)
            {
                // Pairs are read two elements at a time; with 5 elements, i takes 0 and 2, and at
                // i = 4 the test 5 < 5 fails, so an unpaired trailing element is dropped.
                for (int i = 0; i + 1 < array.Elements.Count; i += 2)
                {
                    var key = array.Elements.GetString(i);
                    if (key != name)
                        pairs.Add(new KeyValuePair<string, PdfItem>(key, array.Elements[i + 1]));
                }
            }
            // The destination is an array of the page reference, /XYZ and three nulls in the left,
            // top and zoom positions.
            var destination = new PdfArray();
            destination.Elements.Add(page.Reference);
            destination.Elements.Add(new PdfName("/XYZ"));
            destination.Elements.Add(PdfNull.Value);
            destination.Elements.Add(PdfNull.Value);
            destination.Elements.Add(PdfNull.Value);
            pairs.Add(new KeyValuePair<string, PdfItem>(name, destination));

            array = new PdfArray();
            // The leaf array is rebuilt sorted by key, because a name tree's keys must be in
            // lexical order; ordinal comparison orders them by character code.
            foreach (var pair in pairs.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                array.Elements.Add(new PdfString(pair.Key));
                array.Elements.Add(pair.Value);
            }
            dests.Elements["/Names"] = array;
        }

        /// <summary>
        /// Turns the links written as "#name" into links to the named destination name. PdfSharpCore
        /// writes a link's action only when saving, so the document is saved and read back first;
        /// the returned document replaces the given one.
        /// </summary>
        public static PdfDocument ResolveNamedLinks(this PdfDocument written)
        {
            // Saving to a memory stream and reopening it in Modify mode is what makes the link
            // actions exist as dictionaries; the reopened document is a separate object graph from
            // written.
            var buffer = new MemoryStream();
            written.Save(buffer, false);
            buffer.Position = 0;
            var document = PdfReader.Open(buffer, PdfDocumentOpenMode.Modify);
            foreach (var page in document.Pages)
            {
                var annots = page.Elements.GetArray("/Annots");
                if (annots == null)
                    continue;
                for (int i = 0; i < annots.Elements.Count; i++)
                {
                    var annot = annots.Elements.GetDictionary(i);
                    var action = annot != null ? annot.Elements.GetDictionary("/A") : null;
                    var uri = action != null ? action.Elements.GetString("/URI") : null;
                    // Only /Link annotations whose /A action carries a /URI starting with "#" are
                    // changed. For example, "#intro" becomes /Dest (intro), a string that a viewer
                    // looks up in the /Dests name tree that AddNamedDestination fills.
                    if (annot.Elements.GetName("/Subtype") == "/Link" && uri != null && uri.StartsWith("#", StringComparison.Ordinal))
                    {
                        // /A is removed because a link annotation may not carry both /A and /Dest.
                        annot.Elements.Remove("/A");
                        annot.Elements["/Dest"] = new PdfString(uri.Substring(1));
                    }
                }
            }
            return document;
        }

        /// <summary>
        /// Imported pages bring their widgets but not the catalog's /AcroForm: this gives the
        /// document a form listing the root fields of those widgets, with the template form's
        /// default appearance.
        /// </summary>
        public static void JoinFormFields(this PdfDocument document, PdfAcroForm templateForm)
        {
            // Each widget is followed up its /Parent chain to the top field, so a root shared by
            // several widgets, such as a radio group, is listed once.
            var roots = new List<PdfDictionary>();
            foreach (var page in document.Pages)
            {
                var annots = page.Elements.GetArray("/Annots");
                if (annots == null)
                    continue;
                for (int i = 0; i < annots.Elements.Count; i++)
                {
                    var field = annots.Elements.GetDictionary(i);
                    if (field == null || field.Elements.GetName("/Subtype") != "/Widget")
                        continue;
                    while (field.Elements.GetDictionary("/Parent") != null)
                        field = field.Elements.GetDictionary("/Parent");
                    if (!roots.Contains(field))
                        roots.Add(field);
                }
            }
            // Without any widget the document gets no form and the catalog is left as it is.
            if (roots.Count == 0)
                return;
            // The form is registered as an indirect object so the catalog can point at it through
            // form.Reference.
            var form = new PdfDictionary(document);
            document.Internals.AddObject(form);
            var fields = new PdfArray();
            foreach (var root in roots)
                fields.Elements.Add(root.Reference);
            form.Elements["/Fields"] = fields;
            var da = templateForm != null ? templateForm.Elements.GetString("/DA") : null;
            // Without a template /DA the default is Helvetica at size 0, which asks the viewer to
            // size the text automatically, and 0 g, which sets black fill.
            form.Elements["/DA"] = new PdfString(string.IsNullOrEmpty(da) ? "/Helv 0 Tf 0 g" : da);
            // /DR supplies the /Helv font that the default appearance names, as the standard Type1
            // Helvetica with WinAnsi encoding, so nothing needs embedding.
            var helvetica = new PdfDictionary();
            helvetica.Elements["/Type"] = new PdfName("/Font");
            helvetica.Elements["/Subtype"] = new PdfName("/Type1");
            helvetica.Elements["/BaseFont"] = new PdfName("/Helvetica");
            helvetica.Elements["/Encoding"] = new PdfName("/WinAnsiEncoding");
            var fonts = new PdfDictionary();
            fonts.Elements["/Helv"] = helvetica;
            var resources = new PdfDictionary();
            resources.Elements["/Font"] = fonts;
            form.Elements["/DR"] = resources;
            // Any /AcroForm the catalog already had is replaced by the new form.
            document.Internals.Catalog.Elements["/AcroForm"] = form.Reference;
        }

        /// <summary>
        /// The /T names from the root field down to this one, joined with '.'.
        /// </summary>
        public static string FullyQualifiedName(this PdfAcroField field)
        {
            // Walks upward through /Parent and prepends each non-empty /T, so the root name comes
            // first. For example, a widget without /T under "Name" under "Person" gives
            // "Person.Name", and unnamed levels add no empty segment.
            var parts = new List<string>();
            PdfDictionary current = field;
            while (current != null)
            {
                var t = current.Elements.GetString("/T");
                if (!string.IsNullOrEmpty(t))
                    parts.Insert(0, t);
                current = current.Elements.GetDictionary("/Parent");
            }
            return string.Join(".", parts);
        }

        /// <summary>
        /// Draws every field's appearance into its page's content, removes the widgets and fields
        /// and drops the form when nothing is left. Text fields are drawn from their value (/V)
        /// with the /DA font size, because a value set in code has no fresh appearance; other
        /// fields use their normal appearance stream (/AP /N).
        /// </summary>
        public static void Flatten(this PdfAcroForm form)
        {
            // Fields are flattened into the document that owns the form, because the pages and
            // their /Annots arrays live there.
            var document = form.Owner;
            var fields = form.Elements.GetArray("/Fields");
            if (fields != null)
            {
                // Each top-level field is flattened recursively. /Fields is then emptied and the
                // /AcroForm entry is removed from the catalog.
                for (int i = 0; i < fields.Elements.Count; i++)
                {
                    var field = fields.Elements.GetDictionary(i);
                    if (field != null)
                        FlattenField(document, field, null, null);
                }
                fields.Elements.Clear();
            }
            document.Internals.Catalog.Elements.Remove("/AcroForm");
        }

        /// <summary>
        /// Nodes with /Kids are not drawn themselves; they pass their own or inherited /FT and /V
        /// to their kids, since widgets often carry only /Rect and appearance keys. A terminal
        /// field without /Rect, or one not found on any page, is skipped and stays in place.
        /// </summary>
        private static void FlattenField(PdfDocument document, PdfDictionary field, string inheritedType, PdfItem inheritedValue)
        {
            var type = field.Elements.GetName("/FT");
            if (string.IsNullOrEmpty(type))
                type = inheritedType;
            // A field's own /V wins over the value inherited from its ancestors.
            var value = field.Elements["/V"] ?? inheritedValue;
            var kids = field.Elements.GetArray("/Kids");
            if (kids != null && kids.Elements.Count > 0)
            {
                for (int i = 0; i < kids.Elements.Count; i++)
                {
                    var kid = kids.Elements.GetDictionary(i);
                    if (kid != null)
                        FlattenField(document, kid, type, value);
                }
                return;
            }
            if (field.Elements.GetRectangle("/Rect") == null)
                return;
            var page = FindPage(document, field);
            if (page == null)
                return;
            if (type == "/Tx")
                DrawText(page, field, value);
            else
                DrawAppearance(page, field);
            RemoveAnnotation(page, field);
        }

        /// <summary>
        /// Linear search over every page's /Annots comparing dictionary identity; it returns null
        /// when no page lists the widget.
        /// </summary>
        private static PdfPage FindPage(PdfDocument document, PdfDictionary widget)
        {
            foreach (var page in document.Pages)
            {
                var annots = page.Elements.GetArray("/Annots");
                if (annots == null)
                    continue;
                for (int i = 0; i < annots.Elements.Count; i++)
                {
                    if (ReferenceEquals(annots.Elements.GetDictionary(i), widget))
                        return page;
                }
            }
            return null;
        }

        /// <summary>
        /// Iterates backwards so RemoveAt does not shift indices that are still to be visited, and
        /// every occurrence of the widget is removed. FindPage has already found the widget here,
        /// so /Annots exists.
        /// </summary>
        private static void RemoveAnnotation(PdfPage page, PdfDictionary widget)
        {
            var annots = page.Elements.GetArray("/Annots");
            for (int i = annots.Elements.Count - 1; i >= 0; i--)
            {
                if (ReferenceEquals(annots.Elements.GetDictionary(i), widget))
                    annots.Elements.RemoveAt(i);
            }
        }

        private static void DrawText(PdfPage page, PdfDictionary widget, PdfItem value)
        {
            // A PdfString gives its text; any other item falls back to ToString. An empty or null
            // value draws nothing, yet the caller still removes the widget.
            var text = value is PdfString ? ((PdfString)value).Value : (value != null ? value.ToString() : null);
            if (string.IsNullOrEmpty(text))
                return;
            var rect = widget.Elements.GetRectangle("/Rect");
            // The font size is the token before "Tf" in /DA, looked up on the widget and otherwise
            // one level up on its parent. For example, "/Helv 10 Tf 0 g" splits into five tokens,
            // Tf is at index 2, and the size is 10. The tf > 0 test guarantees there is a
            // preceding token.
            double size = 0;
            var da = widget.Elements.GetString("/DA");
            if (string.IsNullOrEmpty(da) && widget.Elements.GetDictionary("/Parent") != null)
                da = widget.Elements.GetDictionary("/Parent").Elements.GetString("/DA");
            if (!string.IsNullOrEmpty(da))
            {
                var tokens = da.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int tf = Array.IndexOf(tokens, "Tf");
                if (tf > 0)
                    double.TryParse(tokens[tf - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out size);
            }
            // A size of 0 (auto), one that is missing or one that cannot be parsed falls back to
            // 70% of the field height, clamped to 4–12 points. For example, height 20 gives 14,
            // clamped to 12; height 10 gives 7.
            if (size <= 0)
                size = Math.Max(4, Math.Min(12, rect.Height * 0.7));
            // Append mode draws over the page's existing content instead of replacing it.
            using (var gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append))
            {
                // The text is always set in Arial rather than the /DA font; SystemFontResolver
                // maps that family to Liberation Sans.
                var font = new XFont("Arial", size);
                // PDF rectangles count from the bottom, XGraphics from the top of the page.
                var box = new XRect(rect.X1 + 2, page.Height.Point - rect.Y2, Math.Max(0, rect.Width - 4), rect.Height);
                // CenterLeft centres the line vertically in the box and starts it at the left
                // inset.
                gfx.DrawString(text, font, XBrushes.Black, box, XStringFormats.CenterLeft);
            }
        }

        private static void DrawAppearance(PdfPage page, PdfDictionary widget)
        {
            // A widget without a usable normal appearance returns without drawing, and the caller
            // then removes it anyway.
            var ap = widget.Elements.GetDictionary("/AP");
            if (ap == null)
                return;
            var normal = ap.Elements.GetDictionary("/N");
            if (normal == null)
                return;
            if (normal.Stream == null)
            {
                // Check boxes and radio buttons keep one appearance per state in /N.
                var state = widget.Elements.GetName("/AS");
                normal = string.IsNullOrEmpty(state) ? null : normal.Elements.GetDictionary(state);
                if (normal == null || normal.Stream == null)
                    return;
            }
            // Only an indirect appearance stream can be listed under /XObject by reference, so a
            // direct one is skipped.
            if (normal.Reference == null)
                return;
            var rect = widget.Elements.GetRectangle("/Rect");
            var bbox = normal.Elements.GetRectangle("/BBox");
            // The scale maps the /BBox onto the /Rect, and the translation puts the BBox corner on
            // the rect corner. For example, with bbox x 10..110 and rect x 50..250, sx = 2 and tx
            // = 50 − 10·2 = 30, so x = 10 maps to 50.
            double sx = bbox != null && bbox.Width > 0 ? rect.Width / bbox.Width : 1;
            double sy = bbox != null && bbox.Height > 0 ? rect.Height / bbox.Height : 1;
            double bx = bbox != null ? bbox.X1 : 0, by = bbox != null ? bbox.Y1 : 0;

            // /Resources and /XObject are created on the page when they are missing.
            var resources = page.Elements.GetDictionary("/Resources");
            if (resources == null)
            {
                resources = new PdfDictionary();
                page.Elements["/Resources"] = resources;
            }
            var xobjects = resources.Elements.GetDictionary("/XObject");
            if (xobjects == null)
            {
                xobjects = new PdfDictionary();
                resources.Elements["/XObject"] = xobjects;
            }
            string name;
            int n = 0;
            // The first unused /FlatN name is taken, so several widgets flattened onto one page
            // become /Flat1, /Flat2 and so on, without replacing existing XObjects.
            do
            {
                name = "/Flat" + (++n).ToString(CultureInfo.InvariantCulture);
            } while (xobjects.Elements.ContainsKey(name));
            xobjects.Elements[name] = normal.Reference;

            // q and Q confine the cm transform to this one Do. The invariant culture keeps a
            // period as the decimal separator, which the content syntax requires.
            var content = string.Format(CultureInfo.InvariantCulture, "q {0} 0 0 {1} {2} {3} cm {4} Do Q\n",
                sx, sy, rect.X1 - bx * sx, rect.Y1 - by * sy, name);
            // AppendContent adds a new content stream after the existing ones, so the appearance
            // is painted on top.
            var stream = page.Contents.AppendContent();
            stream.CreateStream(Encoding.ASCII.GetBytes(content));
        }
    }

    /// <summary>
    /// Resolves the fonts the descriptions name from the system's font folders: Arial and
    /// Helvetica (and families that are not installed) to Liberation Sans, which has Arial's
    /// metrics, Times to Liberation Serif and Courier to Liberation Mono.
    /// </summary>
    internal sealed class SystemFontResolver : PdfSharpCore.Utils.FontResolver
    {
        /// <summary>
        /// Keys are compared case-insensitively, so "arial" and "ARIAL" both map to Liberation
        /// Sans.
        /// </summary>
        private static readonly Dictionary<string, string> Substitutes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Arial", "Liberation Sans" }, { "Helvetica", "Liberation Sans" }, { "Helv", "Liberation Sans" },
            { "Times New Roman", "Liberation Serif" }, { "Times", "Liberation Serif" },
            { "Courier New", "Liberation Mono" }, { "Courier", "Liberation Mono" }
        };

        public SystemFontResolver()
        {
            // With this flag the base resolver returns null for a missing family instead of
            // failing, which is what lets the ?? chain in ResolveTypeface try the next font.
            NullIfFontNotFound = true;
        }

        public override FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            string substitute;
            if (Substitutes.TryGetValue(familyName ?? string.Empty, out substitute))
                familyName = substitute;
            // Tries the requested or substituted family, then Liberation Sans, then DejaVu Sans,
            // in the same style; if none of these is installed the result is null.
            return base.ResolveTypeface(familyName, isBold, isItalic)
                ?? base.ResolveTypeface("Liberation Sans", isBold, isItalic)
                ?? base.ResolveTypeface("DejaVu Sans", isBold, isItalic);
        }

        /// <summary>
        /// Sets this resolver for all PdfSharpCore font use, once.
        /// </summary>
        public static void Register()
        {
            // A second call returns early, so the resolver is installed at most once.
            if (GlobalFontSettings.FontResolver is SystemFontResolver)
                return;
            try
            {
                GlobalFontSettings.FontResolver = new SystemFontResolver();
            }
            catch (InvalidOperationException)
            {
                // Fonts were already resolved by the host; its resolver stays.
            }
        }
    }
}
