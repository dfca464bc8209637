/*
 * Describes a PDF job as data and moves it to and from XML in two separate layouts. The job holds
 * a template path, output security settings, mappings from document fields to values, an ordered
 * list of content blocks and named paragraph styles. Load and Save let XmlSerializer map the
 * public properties. LoadManually and SaveManually build and read a hand-made layout with other
 * element names (FieldMappings/FieldMap, Contents/Content, Styles/Style) and attributes in place
 * of child elements, so each loader expects the output of its matching saver. Only the manual
 * loader goes through AddFieldMap and AddStyle and so drops duplicate names, while CultureInfo
 * resolves the Culture string lazily and caches it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Globalization;
using Zennonix.PdfDocDescription.TextProperties;

namespace Zennonix.PdfDocDescription
{
    /// <summary>
    /// Description format of documents based on PDF Template and fields
    /// which have to be filled in before printing.
    /// </summary>
    [Serializable]
    public class DocumentDescription
    {
        public string TemplatePath { get; set; }

        public bool SecureOutput { get; set; }

        public string OwnerPassword { get; set; }

        public string UserPassword { get; set; }

        /// <summary>
        /// Created once in the constructor and never replaced; the property below has no setter, so
        /// callers and XmlSerializer can only add to this same instance.
        /// </summary>
        private readonly List<FieldMap> fieldMaps;

        /// <summary>
        /// XmlSerializer fills a get-only List property by calling Add on the existing list, which
        /// works only because the constructor has already created it.
        /// </summary>
        [XmlArray("FieldMaps")]
        public List<FieldMap> FieldMaps
        {
            get { return fieldMaps; }
        }


        /// <summary>
        /// Keeps insertion order and, unlike the field maps and styles, accepts duplicates.
        /// </summary>
        private readonly List<DocumentContent> contents;

        [XmlArray("Contents")]
        public List<DocumentContent> Contents
        {
            get { return contents; }
        }

        /// <summary>
        /// Raw culture name as stored in the XML; it is turned into a CultureInfo only through the
        /// CultureInfo property.
        /// </summary>
        public string Culture { get; set; }

        /// <summary>
        /// Cache for the CultureInfo property; null until that property is first read.
        /// </summary>
        private CultureInfo cultureInfo;

        /// <summary>
        /// The result is computed on the first read and then cached, so setting Culture afterwards
        /// does not change what this instance returns.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get
            {
                // Once set, the cache is returned as is, including the invariant fallback chosen
                // earlier for an empty or unknown name.
                if(cultureInfo != null)
                {
                    return cultureInfo;
                }

                // if nothing to parse
                cultureInfo = CultureInfo.InvariantCulture;

                // parse
                if(!string.IsNullOrEmpty(Culture))
                {
                    // GetCultureInfo throws for a name the platform does not recognise, and the
                    // catch below turns that into the invariant culture rather than failing the
                    // read.
                    try
                    {
                        cultureInfo = CultureInfo.GetCultureInfo(Culture);
                        // A neutral name has no region, so it is widened to its specific culture,
                        // e.g. "de" becomes "de-DE" and "en" becomes "en-US".
                        if (cultureInfo.IsNeutralCulture)
                        {
                            cultureInfo = CultureInfo.CreateSpecificCulture(Culture);
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure, whether at lookup or while widening a neutral name, leaves
                        // the invariant culture, so a bad Culture value never surfaces as an
                        // exception here.
                        cultureInfo = CultureInfo.InvariantCulture;
                    }
                }

                return cultureInfo;
            }
        }

        private readonly List<ParagraphStyle> styles;

        [XmlArray("Styles")]
        public List<ParagraphStyle> Styles
        {
            get { return styles; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentDescription"/> class.
        /// </summary>
        public DocumentDescription()
        {
            // All three lists exist before any property setter or Add call, so XmlSerializer and
            // the Add methods can rely on them being non-null.
            fieldMaps = new List<FieldMap>();
            contents = new List<DocumentContent>();
            styles = new List<ParagraphStyle>();
        }

        /// <summary>
        /// Adds the field map.
        /// </summary>
        /// <param name="map">The map FieldMap object.</param>
        /// <returns></returns>
        public FieldMap AddFieldMap(FieldMap map)
        {
            // Duplicates are judged by DocumentFieldName with ordinal string equality, so the
            // first map with a given name wins. The argument is returned even when it was not
            // stored: adding a second map named "Total" returns that second object, yet the list
            // still holds the first.
            if (fieldMaps.TrueForAll(m => m.DocumentFieldName != map.DocumentFieldName))
                fieldMaps.Add(map);
            return map;
        }

        /// <summary>
        /// Adds the content.
        /// </summary>
        /// <param name="content">The content DocumentContent object.</param>
        public void AddContent(DocumentContent content)
        {
            // No duplicate check here; adding the same DocumentContent twice puts it in the list
            // twice.
            contents.Add(content);
        }

        /// <summary>
        /// Adds the style.
        /// </summary>
        /// <param name="style">The style ParagraphStyle object.</param>
        public void AddStyle(ParagraphStyle style)
        {
            // As with field maps, a style whose Name matches one already present is silently
            // ignored, and the earlier style stays in force.
            if(styles.TrueForAll(s => s.Name != style.Name))
                styles.Add(style);    
        }

        /// <summary>
        /// Loads from file by using XML deserialization.
        /// </summary>
        /// <param name="path">The file path (*.xml)</param>
        /// <returns></returns>
        public static DocumentDescription Load(string path)
        {
            // The serializer reflects over public read/write properties and get-only lists, so the
            // get-only CultureInfo property is left out and only Culture is written.
            var xs = new XmlSerializer(typeof (DocumentDescription));

            DocumentDescription dd;
            // Every failure, such as a missing file, denied access, malformed XML or an unexpected
            // element type, ends in null, so callers must check the result.
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    // Deserialization builds the object through the public parameterless
                    // constructor and then adds the list items directly, bypassing AddFieldMap and
                    // AddStyle, so duplicate names in the file are kept.
                    dd = (DocumentDescription) xs.Deserialize(stream);
                }
            }
            catch (Exception)
            {
                return null;
            }

            return dd;
        }

        /// <summary>
        /// Saves to file using XML serialization
        /// </summary>
        /// <param name="path">The file path (*.xml)</param>
        public void Save(string path)
        {
            var xs = new XmlSerializer(typeof (DocumentDescription));

            // FileMode.Create truncates an existing file, and FileShare.None keeps other readers
            // and writers out while the XML is written.
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // A serialization exception still propagates to the caller after the finally block
                // closes the stream, and the file may be left partly written.
                try
                {
                    xs.Serialize(fs, this);
                }
                finally
                {
                    fs.Close();
                }
            }
        }

        /// <summary>
        /// Fully manually loads from file.
        /// </summary>
        /// <param name="path">The file path (*.xml)</param>
        public void LoadManually(string path)
        {
            // Values from the file are merged into the current instance: lists are not cleared,
            // and properties whose attributes are absent keep what they already hold.
            var doc = new XmlDocument();
            // Without a resolver, the document does not fetch external DTDs or entities that the
            // file references.
            doc.XmlResolver = null;
            doc.Load(path);
            // The root element's name is not checked; any root with the expected children and
            // attributes is read.
            var root = doc.DocumentElement;

            // Each attribute is applied only if present, so reading a file that lacks it leaves
            // the current value alone.
            if(root.Attributes["Culture"] != null)
            {
                Culture = root.Attributes["Culture"].Value;
            }
            
            if (root.Attributes["SecureOutput"] != null)
            {
                // Only "true", in any letter case, gives true; "1", "yes" or any other text gives
                // false.
                SecureOutput = string.Compare(root.Attributes["SecureOutput"].Value, "true", StringComparison.OrdinalIgnoreCase) == 0;
            }
            if (root.Attributes["OwnerPassword"] != null)
            {
                OwnerPassword = root.Attributes["OwnerPassword"].Value;
            }
            if (root.Attributes["UserPassword"] != null)
            {
                UserPassword = root.Attributes["UserPassword"].Value;
            }

            // template
            XmlNode templatePathNode = root.SelectSingleNode("TemplatePath");
            if (templatePathNode != null)
            {
                TemplatePath = templatePathNode.InnerText;
            }
            
            // field maps
            XmlNodeList fieldmaps = root.SelectNodes("FieldMappings/FieldMap");
            // SelectNodes returns an empty list when nothing matches, so a file without this
            // section simply skips the loop.
            if (fieldmaps != null)
            {
                FieldMap fm;
                foreach (XmlNode n in fieldmaps)
                {
                    // DocField is required: a FieldMap element without it throws
                    // NullReferenceException, and the maps and properties read before it stay in
                    // this instance.
                    fm = new FieldMap(n.Attributes["DocField"].Value);

                    if (n.Attributes["SystemField"] != null)
                        fm.SystemFieldName = n.Attributes["SystemField"].Value;

                    if (n.Attributes["Value"] != null)
                        fm.Value = n.Attributes["Value"].Value;

                    // Routed through AddFieldMap, so a repeated DocField keeps only its first
                    // occurrence.
                    AddFieldMap(fm);
                }
            }
            
            XmlNodeList contentNodes = root.SelectNodes("Contents/Content");
            if(contentNodes != null)
            {
                DocumentContent dc;
                foreach (XmlNode n in contentNodes)
                {
                    dc = new DocumentContent();

                    if (n.Attributes["Header"] != null)
                    {
                        dc.Header = n.Attributes["Header"].Value;
                    }
                    if (n.Attributes["PageFooter"] != null)
                    {
                        dc.PageFooter = n.Attributes["PageFooter"].Value;
                    }
                    if (n.Attributes["BookmarkName"] != null)
                    {
                        dc.BookmarkName = n.Attributes["BookmarkName"].Value;
                    }
                    if(n.Attributes["TemplatePage"] != null)
                    {
                        // Unlike the margins below, this uses the current thread culture; a
                        // non-numeric value throws FormatException and stops the load.
                        dc.TemplatePageIndex = int.Parse(n.Attributes["TemplatePage"].Value);
                    }
                    if (n.Attributes["ExternalDoc"] != null)
                    {
                        dc.ExternalDocumentPath = n.Attributes["ExternalDoc"].Value;
                    }
                    if (n.Attributes["ContentType"] != null)
                    {
                        // Enum.Parse here is case-sensitive and throws ArgumentException for an
                        // unknown name; it also accepts a numeric string as the underlying value.
                        dc.ContentType = (TextContentType)Enum.Parse(typeof(TextContentType), n.Attributes["ContentType"].Value);
                    }
                    if (n.Attributes["MarginTop"] != null)
                    {
                        // Margins are integers in invariant format, so "12" reads as 12 under any
                        // thread culture, while "12.5" throws FormatException.
                        dc.MarginTop = int.Parse(n.Attributes["MarginTop"].Value, CultureInfo.InvariantCulture);
                    }
                    if (n.Attributes["MarginBottom"] != null)
                    {
                        dc.MarginBottom = int.Parse(n.Attributes["MarginBottom"].Value, CultureInfo.InvariantCulture);
                    }
                    if (n.Attributes["MarginLeft"] != null)
                    {
                        dc.MarginLeft = int.Parse(n.Attributes["MarginLeft"].Value, CultureInfo.InvariantCulture);
                    }
                    if (n.Attributes["MarginRight"] != null)
                    {
                        dc.MarginRight = int.Parse(n.Attributes["MarginRight"].Value, CultureInfo.InvariantCulture);
                    }

                    // InnerText joins all text and CDATA children, so the CDATA section written by
                    // SaveManually comes back character for character.
                    var textNode = n.SelectSingleNode("TextContent");
                    if(textNode != null)
                    {
                        dc.TextContent = textNode.InnerText;
                    }

                    // Contents keep the file order and are never deduplicated.
                    AddContent(dc);
                }
            }

            XmlNodeList stylesNodes = root.SelectNodes("Styles/Style");
            if (stylesNodes != null)
            {
                foreach (XmlNode n in stylesNodes)
                {
                    // A new style is built per element; attributes that are absent keep the values
                    // the ParagraphStyle constructor sets.
                    var style = new ParagraphStyle();

                    if(n.Attributes["Name"] != null)
                    {
                        style.Name = n.Attributes["Name"].Value;
                    }
                    if(n.Attributes["TextAlignment"] != null)
                    {
                        style.TextAlignment = n.Attributes["TextAlignment"].Value;
                    }
                    if(n.Attributes["BackgroundColor"] != null)
                    {
                        style.BackgroundColor = n.Attributes["BackgroundColor"].Value;
                    }
                    if(n.Attributes["BorderColor"] != null)
                    {
                        style.BorderColor = n.Attributes["BorderColor"].Value;
                    }
                    if(n.Attributes["BorderWidth"] != null)
                    {
                        // Floats are read in invariant format, so "1.5" means one and a half even
                        // where the thread culture uses a comma.
                        style.BorderWidth = float.Parse(n.Attributes["BorderWidth"].Value, CultureInfo.InvariantCulture);
                    }
                    if(n.Attributes["LeftIndent"] != null)
                    {
                        style.LeftIndent = float.Parse(n.Attributes["LeftIndent"].Value, CultureInfo.InvariantCulture);
                    }
                    if(n.Attributes["RightIndent"] != null)
                    {
                        style.RightIndent = float.Parse(n.Attributes["RightIndent"].Value, CultureInfo.InvariantCulture);
                    }
                    if(n.Attributes["MarginTop"] != null)
                    {
                        style.MarginTop = float.Parse(n.Attributes["MarginTop"].Value, CultureInfo.InvariantCulture);
                    }
                    if(n.Attributes["MarginBottom"] != null)
                    {
                        style.MarginBottom = float.Parse(n.Attributes["MarginBottom"].Value, CultureInfo.InvariantCulture);
                    }

                    // font
                    var fontNode = n.SelectSingleNode("Font");
                    // A FontDescription is created only when a Font child exists; otherwise
                    // style.Font is not assigned here.
                    if(fontNode != null)
                    {
                        var fontDescr = new FontDescription();
                        style.Font = fontDescr;

                        if(fontNode.Attributes["Name"] != null)
                        {
                            fontDescr.Name = fontNode.Attributes["Name"].Value;
                        }
                        if(fontNode.Attributes["Color"] != null)
                        {
                            fontDescr.Color = fontNode.Attributes["Color"].Value;
                        }
                        if(fontNode.Attributes["Size"] != null)
                        {
                            fontDescr.Size = float.Parse(fontNode.Attributes["Size"].Value, CultureInfo.InvariantCulture);
                        }
                        if(fontNode.Attributes["Bold"] != null)
                        {
                            fontDescr.Bold = string.Compare(fontNode.Attributes["Bold"].Value, "true", 
                                StringComparison.OrdinalIgnoreCase) == 0;
                        }
                        if(fontNode.Attributes["Italic"] != null)
                        {
                            fontDescr.Italic = string.Compare(fontNode.Attributes["Italic"].Value, "true",
                                StringComparison.OrdinalIgnoreCase) == 0;
                        }
                        if(fontNode.Attributes["Subscript"] != null)
                        {
                            fontDescr.Subscript = string.Compare(fontNode.Attributes["Subscript"].Value, "true",
                                StringComparison.OrdinalIgnoreCase) == 0;
                        }
                        if(fontNode.Attributes["Superscript"] != null)
                        {
                            fontDescr.Superscript = string.Compare(fontNode.Attributes["Superscript"].Value, "true",
                                StringComparison.OrdinalIgnoreCase) == 0;
                        }
                    }

                    // A style whose Name is already in the list is dropped by AddStyle, so of two
                    // Style elements named "Body" only the first applies.
                    AddStyle(style);
                }
            }
        }

        /// <summary>
        /// Creates XML document manually using XmlDocument
        /// </summary>
        public void SaveManually(string path)
        {
            // Produces the layout that LoadManually reads, writing most values only when they
            // differ from their defaults so that the file stays short.
            var doc = new XmlDocument();

            var root = doc.CreateElement("DocumentDescription");

            // culture
            if(!string.IsNullOrEmpty(Culture))
            {
                // An empty or null Culture is omitted; on reload, CultureInfo then falls back to
                // the invariant culture.
                root.Attributes.Append(CreateAttribute(doc,"Culture", Culture));
            }

            // security
            if (SecureOutput)
            {
                // False is not written; LoadManually leaves SecureOutput unchanged when the
                // attribute is missing, so false survives a load into a fresh instance.
                root.Attributes.Append(CreateAttribute(doc, "SecureOutput", "true"));
            }
            if (!string.IsNullOrEmpty(OwnerPassword))
            {
                root.Attributes.Append(CreateAttribute(doc, "OwnerPassword", OwnerPassword));
            }
            if (!string.IsNullOrEmpty(UserPassword))
            {
                root.Attributes.Append(CreateAttribute(doc, "UserPassword", UserPassword));
            }

            // template
            root.AppendChild(CreateValueNode(doc, "TemplatePath", TemplatePath));

            // field maps
            XmlNode fieldMappingsNode = root.AppendChild(doc.CreateElement("FieldMappings"));
            // Each map gets a DocField attribute, which LoadManually requires, and empty
            // SystemField or Value strings are left out.
            foreach (FieldMap fm in fieldMaps)
            {
                var node = fieldMappingsNode.AppendChild(doc.CreateElement("FieldMap"));
                node.Attributes.Append(CreateAttribute(doc, "DocField", fm.DocumentFieldName));
                
                // sys
                if(!string.IsNullOrEmpty(fm.SystemFieldName))
                {
                    node.Attributes.Append(CreateAttribute(doc, "SystemField", fm.SystemFieldName));
                }
                // value
                if(!string.IsNullOrEmpty(fm.Value))
                {
                    node.Attributes.Append(CreateAttribute(doc, "Value", fm.Value));
                }
            }
            
            // contents
            XmlNode contentsNode = root.AppendChild(doc.CreateElement("Contents"));
            // Contents are written in list order, which LoadManually restores in the same order.
            foreach(DocumentContent dc in contents)
            {
                var node = contentsNode.AppendChild(doc.CreateElement("Content"));

                // header
                if(!string.IsNullOrEmpty(dc.Header))
                {
                    // Header, PageFooter and BookmarkName are written only when non-empty, so an
                    // empty string and null both reload as null.
                    node.Attributes.Append(CreateAttribute(doc, "Header", dc.Header));
                }
                // page footer
                if(!string.IsNullOrEmpty(dc.PageFooter))
                {
                    node.Attributes.Append(CreateAttribute(doc, "PageFooter", dc.PageFooter));
                }
                // bookmarkName
                if(!string.IsNullOrEmpty(dc.BookmarkName))
                {
                    node.Attributes.Append(CreateAttribute(doc, "BookmarkName", dc.BookmarkName));
                }
                // templatePage
                if(dc.TemplatePageIndex > 0)
                {
                    // Zero and negative page indexes are omitted, so on reload they all come back
                    // as 0.
                    node.Attributes.Append(CreateAttribute(doc, "TemplatePage", dc.TemplatePageIndex.ToString(CultureInfo.InvariantCulture)));
                }
                // content type and margins
                if(dc.ContentType != TextContentType.Text)
                {
                    // Text is not written; on reload a missing attribute leaves ContentType at its
                    // default value. Any other value is written by its enum name, which Enum.Parse
                    // reads back.
                    node.Attributes.Append(CreateAttribute(doc, "ContentType", dc.ContentType.ToString()));
                }
                // Margins of zero or below are omitted, so a negative margin reloads as 0.
                if(dc.MarginTop > 0)
                {
                    node.Attributes.Append(CreateAttribute(doc, "MarginTop", dc.MarginTop.ToString(CultureInfo.InvariantCulture)));
                }
                if(dc.MarginBottom > 0)
                {
                    node.Attributes.Append(CreateAttribute(doc, "MarginBottom", dc.MarginBottom.ToString(CultureInfo.InvariantCulture)));
                }
                if(dc.MarginLeft > 0)
                {
                    node.Attributes.Append(CreateAttribute(doc, "MarginLeft", dc.MarginLeft.ToString(CultureInfo.InvariantCulture)));
                }
                if(dc.MarginRight > 0)
                {
                    node.Attributes.Append(CreateAttribute(doc, "MarginRight", dc.MarginRight.ToString(CultureInfo.InvariantCulture)));
                }
                // text content
                if(!string.IsNullOrEmpty(dc.TextContent))
                {
                    // inner text
                    var textNode = doc.CreateElement("TextContent");
                    // Placing the styled XML text in a CDATA section keeps its tags and ampersands
                    // literal instead of escaping each one.
                    var section = doc.CreateCDataSection(dc.TextContent);
                    textNode.AppendChild(section);
                    node.AppendChild(textNode);
                }
                else if(!string.IsNullOrEmpty(dc.ExternalDocumentPath))
                {
                    // ExternalDoc is written only when TextContent is empty, so a content block
                    // with both keeps only its text after a round trip.
                    node.Attributes.Append(CreateAttribute(doc, "ExternalDoc", dc.ExternalDocumentPath));
                }
            }

            // The Styles element appears only if there is at least one style; LoadManually reads a
            // missing section as an empty list.
            if(styles.Count > 0)
            {
                var stylesNode = root.AppendChild(doc.CreateElement("Styles"));
                foreach (ParagraphStyle ps in styles)
                {
                    var node = stylesNode.AppendChild(doc.CreateElement("Style"));
                    // Name is written unconditionally because LoadManually and AddStyle use it to
                    // tell styles apart.
                    node.Attributes.Append(CreateAttribute(doc, "Name", ps.Name));

                    if (!string.IsNullOrEmpty(ps.TextAlignment))
                    {
                        node.Attributes.Append(CreateAttribute(doc, "TextAlignment", ps.TextAlignment));
                    }
                    if (!string.IsNullOrEmpty(ps.BackgroundColor))
                    {
                        node.Attributes.Append(CreateAttribute(doc, "BackgroundColor", ps.BackgroundColor));
                    }
                    if (!string.IsNullOrEmpty(ps.BorderColor))
                    {
                        node.Attributes.Append(CreateAttribute(doc, "BorderColor", ps.BorderColor));
                    }
                    // Non-positive widths, indents and margins are omitted and reload as the
                    // style's constructor defaults.
                    if (ps.BorderWidth > 0)
                    {
                        node.Attributes.Append(CreateAttribute(doc, "BorderWidth", ps.BorderWidth.ToString(CultureInfo.InvariantCulture)));
                    }
                    if (ps.BorderWidth > 0)
                    {
                        node.Attributes.Append(CreateAttribute(doc, "BorderWidth", ps.BorderWidth.ToString(CultureInfo.InvariantCulture)));
                    }
                    if (ps.LeftIndent > 0)
                    {
                        node.Attributes.Append(CreateAttribute(doc, "LeftIndent", ps.LeftIndent.ToString(CultureInfo.InvariantCulture)));
                    }
                    if (ps.RightIndent > 0)
                    {
                        node.Attributes.Append(CreateAttribute(doc, "RightIndent", ps.RightIndent.ToString(CultureInfo.InvariantCulture)));
                    }
                    if (ps.MarginTop > 0)
                    {
                        node.Attributes.Append(CreateAttribute(doc, "MarginTop", ps.MarginTop.ToString(CultureInfo.InvariantCulture)));
                    }
                    if (ps.MarginBottom > 0)
                    {
                        node.Attributes.Append(CreateAttribute(doc, "MarginBottom", ps.MarginBottom.ToString(CultureInfo.InvariantCulture)));
                    }

                    // font
                    if (ps.Font != null)
                    {
                        // The Font element is written whenever a font object exists, even with all
                        // defaults, so LoadManually recreates an empty FontDescription instead of
                        // leaving Font unassigned.
                        var fontNode = node.AppendChild(doc.CreateElement("Font"));

                        if (ps.Font.Bold)
                        {
                            // Only true flags are written; LoadManually leaves the font's flags at
                            // their defaults when an attribute is absent.
                            fontNode.Attributes.Append(CreateAttribute(doc, "Bold", "true"));
                        }
                        if (ps.Font.Italic)
                        {
                            fontNode.Attributes.Append(CreateAttribute(doc, "Italic", "true"));
                        }
                        if (ps.Font.Subscript)
                        {
                            fontNode.Attributes.Append(CreateAttribute(doc, "Subscript", "true"));
                        }
                        if (ps.Font.Superscript)
                        {
                            fontNode.Attributes.Append(CreateAttribute(doc, "Superscript", "true"));
                        }
                        if (!string.IsNullOrEmpty(ps.Font.Color))
                        {
                            fontNode.Attributes.Append(CreateAttribute(doc, "Color", ps.Font.Color));
                        }
                        if (ps.Font.Size > 0)
                        {
                            // Size is written in invariant format to match the float.Parse call in
                            // LoadManually.
                            fontNode.Attributes.Append(CreateAttribute(doc, "Size", ps.Font.Size.ToString(CultureInfo.InvariantCulture)));
                        }
                        if (!string.IsNullOrEmpty(ps.Font.Name))
                        {
                            fontNode.Attributes.Append(CreateAttribute(doc, "Name", ps.Font.Name));
                        }
                    }
                }
            }

            // The root is attached only after its subtree is built; doc.Save then creates or
            // overwrites the file at path.
            doc.AppendChild(root);
            doc.Save(path);
        }

        /// <summary>
        /// Builds an element holding one text node; any markup characters in the value are escaped
        /// when the document is saved.
        /// </summary>
        private static System.Xml.XmlNode CreateValueNode(System.Xml.XmlDocument doc, string name, string value)
        {
            var node = doc.CreateElement(name);
            node.AppendChild(doc.CreateTextNode(value));
            return node;
        }
        /// <summary>
        /// Sets the attribute value as plain text; quotes, ampersands and angle brackets are
        /// escaped when the document is saved.
        /// </summary>
        private static System.Xml.XmlAttribute CreateAttribute(System.Xml.XmlDocument doc, string name, string value)
        {
            var attr = doc.CreateAttribute(name);
            attr.Value = value;
            return attr;
        }
    }
}
