// Replaces the layout engine of HtmlRenderer.Core (not served): maps HTML (parsed with HtmlAgilityPack) and its
// inline CSS onto a MigraDocCore document that PdfGenerator renders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using HtmlAgilityPack;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using PdfSharpCore.Drawing;
using TheArtOfDev.HtmlRenderer.PdfSharp;
using ImageSource = MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes.ImageSource;

namespace TheArtOfDev.HtmlRenderer.Core
{
    /// <summary>
    /// Converts HTML into one MigraDoc section: blocks become paragraphs, tables become tables,
    /// headings and anchors become bookmarks and "#name" links local hyperlinks.
    /// </summary>
    internal sealed class HtmlLayout
    {
        private const string DefaultFont = "Arial";
        private const double DefaultSize = 12;

        private static readonly Dictionary<string, double> HeadingSizes = new Dictionary<string, double>
        {
            { "h1", 24 }, { "h2", 18 }, { "h3", 14 }, { "h4", 12 }, { "h5", 10 }, { "h6", 8 }
        };

        private static readonly HashSet<string> BlockTags = new HashSet<string>
        {
            "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "blockquote", "pre", "center",
            "address", "dt", "dd", "dl", "ul", "ol", "section", "article", "header", "footer", "body", "html", "form"
        };

        /// <summary>
        /// The head, script, style, title, meta and link elements are dropped with all their
        /// content, so only inline style attributes reach ApplyCss. HtmlRenderer itself reads the
        /// CSS of style elements into its stylesheet and applies their selectors to the whole
        /// document.
        /// </summary>
        private static readonly HashSet<string> SkippedTags = new HashSet<string> { "head", "script", "style", "title", "meta", "link" };

        private readonly PdfGenerateConfig config;
        private readonly HashSet<string> anchors = new HashSet<string>();
        private readonly List<string> pendingBookmarks = new List<string>();
        private double contentWidth;

        /// <summary>
        /// Text style and block format in effect for a node.
        /// </summary>
        private sealed class State
        {
            public string Font = DefaultFont;
            public double Size = DefaultSize;
            public bool Bold, Italic, Underline, Pre;
            public Color? Color;
            public ParagraphAlignment Alignment = ParagraphAlignment.Left;
            public double Indent;
            public Hyperlink Link;
            public bool Ordered;

            public State Clone()
            {
                return (State)MemberwiseClone();
            }
        }

        /// <summary>
        /// Where paragraphs go (a section or a table cell) and the paragraph being filled.
        /// </summary>
        private sealed class Target
        {
            public Section Section;
            public Cell Cell;
            public Paragraph Current;
            public Paragraph Last;
            public bool LastWasSpace = true;
            public string Prefix;
            public BlockFormat Block;
        }

        /// <summary>
        /// The block format a paragraph gets when it is started lazily by its first content.
        /// </summary>
        private sealed class BlockFormat
        {
            public double SpaceBefore, SpaceAfter, Indent, RightIndent;
            public Color? Background, BorderColor;
            public double BorderWidth;
        }

        private sealed class ListCounter
        {
            public int Value;
        }

        private readonly Stack<ListCounter> counters = new Stack<ListCounter>();

        public HtmlLayout(PdfGenerateConfig config)
        {
            this.config = config;
        }

        public Document Build(string html, XSize pageSize)
        {
            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(html);
            foreach (var error in htmlDoc.ParseErrors)
            {
                if (error.Code != HtmlParseErrorCode.EndTagNotRequired)
                    config.OnRenderError(string.Format(CultureInfo.InvariantCulture, "HTML error at line {0}, column {1}: {2}", error.Line, error.LinePosition, error.Reason), null);
            }
            CollectAnchors(htmlDoc.DocumentNode);

            var doc = new Document();
            doc.Styles[StyleNames.Normal].Font.Name = DefaultFont;
            doc.Styles[StyleNames.Normal].Font.Size = DefaultSize;
            Section section = doc.AddSection();
            var setup = section.PageSetup;
            setup.PageWidth = Unit.FromPoint(pageSize.Width);
            setup.PageHeight = Unit.FromPoint(pageSize.Height);
            setup.TopMargin = Unit.FromPoint(config.MarginTop);
            setup.BottomMargin = Unit.FromPoint(config.MarginBottom);
            setup.LeftMargin = Unit.FromPoint(config.MarginLeft);
            setup.RightMargin = Unit.FromPoint(config.MarginRight);
            contentWidth = pageSize.Width - config.MarginLeft - config.MarginRight;

            var target = new Target { Section = section };
            Walk(htmlDoc.DocumentNode, new State(), target);
            if (pendingBookmarks.Count > 0)
                StartParagraph(target, new State());
            // An empty document still gets one (empty) page.
            if (section.Elements.Count == 0)
                section.AddParagraph();
            return doc;
        }

        private void CollectAnchors(HtmlNode node)
        {
            foreach (var n in node.Descendants())
            {
                if (n.NodeType != HtmlNodeType.Element)
                    continue;
                var name = AnchorName(n);
                if (name != null)
                    anchors.Add(name);
            }
        }

        /// <summary>
        /// The bookmark an element makes: its id, a[name], or a heading's text.
        /// </summary>
        private static string AnchorName(HtmlNode n)
        {
            var id = n.GetAttributeValue("id", null);
            if (string.IsNullOrEmpty(id) && n.Name == "a")
                id = n.GetAttributeValue("name", null);
            if (!string.IsNullOrEmpty(id))
                return HtmlEntity.DeEntitize(id);
            if (HeadingSizes.ContainsKey(n.Name))
            {
                var text = Collapse(HtmlEntity.DeEntitize(n.InnerText)).Trim();
                return text.Length > 0 ? text : null;
            }
            return null;
        }

        private void Walk(HtmlNode node, State state, Target target)
        {
            foreach (var child in node.ChildNodes)
            {
                switch (child.NodeType)
                {
                    case HtmlNodeType.Text:
                        AddText(((HtmlTextNode)child).Text, state, target);
                        break;
                    case HtmlNodeType.Element:
                        WalkElement(child, state, target);
                        break;
                }
            }
        }

        private void WalkElement(HtmlNode node, State parent, Target target)
        {
            string tag = node.Name.ToLowerInvariant();
            if (SkippedTags.Contains(tag))
                return;

            var state = parent.Clone();
            var block = new BlockFormat();
            ApplyTag(tag, node, state, block);
            ApplyCss(node.GetAttributeValue("style", null), state, block);

            var anchor = AnchorName(node);
            if (anchor != null)
            {
                // A block's bookmark belongs to the block's first paragraph, not the one before.
                if (BlockTags.Contains(tag))
                    EndParagraph(target);
                AddBookmark(anchor, target);
            }

            switch (tag)
            {
                case "br":
                    EnsureParagraph(target, state).AddLineBreak();
                    target.LastWasSpace = true;
                    return;
                case "hr":
                    EndParagraph(target);
                    var rule = NewParagraph(target, state);
                    rule.Format.Borders.Bottom.Width = 0.75;
                    rule.Format.Borders.Bottom.Color = Colors.Gray;
                    rule.Format.SpaceAfter = 6;
                    EndParagraph(target);
                    return;
                case "img":
                    AddImage(node, state, target);
                    return;
                // A table nested inside a cell is not laid out as a table in this stub. It falls
                // through to the block handling below, and each of its rows becomes paragraphs of
                // the enclosing cell, with the row's cells running together inline. HtmlRenderer
                // lays out nested tables as real tables.
                case "table":
                    if (target.Cell == null)
                    {
                        AddTable(node, state, target);
                        return;
                    }
                    break;
                case "a":
                    var href = node.GetAttributeValue("href", null);
                    if (!string.IsNullOrEmpty(href))
                    {
                        var paragraph = EnsureParagraph(target, state);
                        href = HtmlEntity.DeEntitize(href);
                        if (href.StartsWith("#", StringComparison.Ordinal) && anchors.Contains(href.Substring(1)))
                            state.Link = paragraph.AddHyperlink(href.Substring(1), HyperlinkType.Local);
                        else
                            state.Link = paragraph.AddHyperlink(href, HyperlinkType.Web);
                        if (parent.Color == null)
                            state.Color = Colors.Blue;
                        state.Underline = true;
                        Walk(node, state, target);
                        return;
                    }
                    break;
                case "ul":
                case "ol":
                    state.Ordered = tag == "ol";
                    state.Indent += 18;
                    counters.Push(new ListCounter());
                    EndParagraph(target);
                    Walk(node, state, target);
                    EndParagraph(target);
                    counters.Pop();
                    return;
                case "li":
                    EndParagraph(target);
                    if (counters.Count > 0)
                    {
                        var counter = counters.Peek();
                        counter.Value++;
                        target.Prefix = state.Ordered ? counter.Value.ToString(CultureInfo.InvariantCulture) + ". " : "\u2022 ";
                    }
                    break;
            }

            if (BlockTags.Contains(tag) || tag == "table" || tag == "tr")
            {
                EndParagraph(target);
                var outer = target.Block;
                target.Block = block;
                block.Indent += state.Indent;
                Paragraph before = target.Last;
                Walk(node, state, target);
                EndParagraph(target);
                if (target.Last != null && target.Last != before && block.SpaceAfter > 0)
                    target.Last.Format.SpaceAfter = block.SpaceAfter;
                target.Block = outer;
                target.Prefix = null;
            }
            else
                Walk(node, state, target);
        }

        /// <summary>
        /// What a tag means by itself, before its style attribute.
        /// </summary>
        private static void ApplyTag(string tag, HtmlNode node, State state, BlockFormat block)
        {
            switch (tag)
            {
                case "b":
                case "strong":
                case "th":
                    state.Bold = true;
                    break;
                case "i":
                case "em":
                case "cite":
                    state.Italic = true;
                    break;
                case "u":
                case "ins":
                    state.Underline = true;
                    break;
                case "p":
                    block.SpaceAfter = 6;
                    break;
                case "blockquote":
                    block.Indent = 24;
                    block.SpaceAfter = 6;
                    break;
                case "center":
                    state.Alignment = ParagraphAlignment.Center;
                    break;
                case "pre":
                case "code":
                    state.Font = "Courier New";
                    state.Pre = tag == "pre";
                    break;
                case "font":
                    var face = node.GetAttributeValue("face", null);
                    if (!string.IsNullOrEmpty(face))
                        state.Font = face.Split(',')[0].Trim().Trim('\'', '"');
                    var color = ParseColor(node.GetAttributeValue("color", null));
                    if (color != null)
                        state.Color = color;
                    int size;
                    if (int.TryParse(node.GetAttributeValue("size", ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out size))
                        state.Size = new double[] { 7.5, 10, 12, 13.5, 18, 24, 36 }[Math.Max(1, Math.Min(7, size)) - 1];
                    break;
            }
            double headingSize;
            if (HeadingSizes.TryGetValue(tag, out headingSize))
            {
                state.Size = headingSize;
                state.Bold = true;
                block.SpaceBefore = headingSize / 2;
                block.SpaceAfter = headingSize / 3;
            }
            var align = node.GetAttributeValue("align", null);
            if (align != null)
                state.Alignment = ParseAlignment(align, state.Alignment);
        }

        /// <summary>
        /// The inline CSS subset: colours, font, margins (px are 0.75 pt), border and text-align.
        /// </summary>
        private static void ApplyCss(string style, State state, BlockFormat block)
        {
            if (string.IsNullOrEmpty(style))
                return;
            foreach (var declaration in HtmlEntity.DeEntitize(style).Split(';'))
            {
                int colon = declaration.IndexOf(':');
                if (colon < 0)
                    continue;
                var name = declaration.Substring(0, colon).Trim().ToLowerInvariant();
                var value = declaration.Substring(colon + 1).Trim();
                if (value.Length == 0)
                    continue;
                // Only the properties listed here are read. Shorthands such as margin, padding and
                // font, and properties such as width, height, display and line-height, fall
                // through and are ignored in this stub, whereas HtmlRenderer parses them.
                switch (name)
                {
                    case "color":
                        state.Color = ParseColor(value) ?? state.Color;
                        break;
                    case "background-color":
                    case "background":
                        block.Background = ParseColor(value) ?? block.Background;
                        break;
                    case "font-family":
                        state.Font = value.Split(',')[0].Trim().Trim('\'', '"');
                        break;
                    case "font-weight":
                        int weight;
                        state.Bold = value == "bold" || value == "bolder" || (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out weight) && weight >= 600);
                        break;
                    case "font-style":
                        state.Italic = value == "italic" || value == "oblique";
                        break;
                    case "font-size":
                        state.Size = ParseLength(value, state.Size) ?? state.Size;
                        break;
                    case "text-decoration":
                        state.Underline = value.Contains("underline");
                        break;
                    case "text-align":
                        state.Alignment = ParseAlignment(value, state.Alignment);
                        break;
                    case "margin-left":
                    case "padding-left":
                        block.Indent += ParseLength(value, state.Size) ?? 0;
                        break;
                    case "margin-right":
                        block.RightIndent = ParseLength(value, state.Size) ?? 0;
                        break;
                    case "margin-top":
                        block.SpaceBefore = ParseLength(value, state.Size) ?? 0;
                        break;
                    case "margin-bottom":
                        block.SpaceAfter = ParseLength(value, state.Size) ?? 0;
                        break;
                    case "border":
                        foreach (var part in value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            var width = ParseLength(part, state.Size);
                            if (width != null)
                                block.BorderWidth = width.Value;
                            else
                                block.BorderColor = ParseColor(part) ?? block.BorderColor;
                        }
                        break;
                }
            }
        }

        private static ParagraphAlignment ParseAlignment(string value, ParagraphAlignment current)
        {
            switch (value.Trim().ToLowerInvariant())
            {
                case "left": return ParagraphAlignment.Left;
                case "right": return ParagraphAlignment.Right;
                case "center": return ParagraphAlignment.Center;
                case "justify": return ParagraphAlignment.Justify;
            }
            return current;
        }

        /// <summary>
        /// A CSS length in points: pt, px (0.75 pt), em, %, or a plain number taken as px.
        /// </summary>
        private static double? ParseLength(string value, double fontSize)
        {
            value = value.Trim().ToLowerInvariant();
            double factor = 0.75;
            if (value.EndsWith("pt")) { factor = 1; value = value.Substring(0, value.Length - 2); }
            else if (value.EndsWith("px")) value = value.Substring(0, value.Length - 2);
            else if (value.EndsWith("em")) { factor = fontSize; value = value.Substring(0, value.Length - 2); }
            else if (value.EndsWith("%")) { factor = fontSize / 100; value = value.Substring(0, value.Length - 1); }
            double number;
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return number * factor;
            return null;
        }

        /// <summary>
        /// #rgb, #rrggbb, rgb(r,g,b), rgba(r,g,b,a) with a in 0-255 (or a CSS fraction with a
        /// decimal point), and a few colour names.
        /// </summary>
        private static Color? ParseColor(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            value = value.Trim().ToLowerInvariant();
            uint rgb;
            if (value.StartsWith("#"))
            {
                var hex = value.Substring(1);
                if (hex.Length == 3)
                    hex = new string(new[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
                if (hex.Length == 6 && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
                    return new Color(0xFF000000 | rgb);
                return null;
            }
            if (value.StartsWith("rgb"))
            {
                int open = value.IndexOf('('), close = value.IndexOf(')');
                if (open < 0 || close < open)
                    return null;
                var parts = value.Substring(open + 1, close - open - 1).Split(',');
                if (parts.Length < 3)
                    return null;
                var channels = new double[4];
                channels[3] = 255;
                for (int i = 0; i < parts.Length && i < 4; i++)
                {
                    double channel;
                    if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out channel))
                        return null;
                    if (i == 3 && parts[i].Contains(".") && channel <= 1)
                        channel *= 255;
                    channels[i] = Math.Max(0, Math.Min(255, channel));
                }
                return new Color((byte)channels[3], (byte)channels[0], (byte)channels[1], (byte)channels[2]);
            }
            switch (value)
            {
                case "black": return new Color(0, 0, 0);
                case "white": return new Color(255, 255, 255);
                case "red": return new Color(255, 0, 0);
                case "green": return new Color(0, 128, 0);
                case "blue": return new Color(0, 0, 255);
                case "yellow": return new Color(255, 255, 0);
                case "gray":
                case "grey": return new Color(128, 128, 128);
                case "silver": return new Color(192, 192, 192);
                case "navy": return new Color(0, 0, 128);
                case "maroon": return new Color(128, 0, 0);
                case "orange": return new Color(255, 165, 0);
                case "purple": return new Color(128, 0, 128);
            }
            return null;
        }

        private static string Collapse(string text)
        {
            var sb = new StringBuilder(text.Length);
            bool space = false;
            foreach (char c in text)
            {
                if (char.IsWhiteSpace(c) && c != '\u00A0')
                {
                    if (!space)
                        sb.Append(' ');
                    space = true;
                }
                else
                {
                    sb.Append(c);
                    space = false;
                }
            }
            return sb.ToString();
        }

        private void AddText(string raw, State state, Target target)
        {
            var text = HtmlEntity.DeEntitize(raw);
            if (state.Pre)
            {
                var lines = text.Replace("\r", "").Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    if (i > 0)
                        EnsureParagraph(target, state).AddLineBreak();
                    if (lines[i].Length > 0)
                        AddRun(lines[i], state, target);
                }
                return;
            }
            text = Collapse(text);
            if (target.LastWasSpace || target.Current == null)
                text = text.TrimStart(' ');
            if (text.Length == 0)
                return;
            AddRun(text, state, target);
            target.LastWasSpace = text.EndsWith(" ");
        }

        private void AddRun(string text, State state, Target target)
        {
            var paragraph = EnsureParagraph(target, state);
            var run = state.Link != null ? state.Link.AddFormattedText(text) : paragraph.AddFormattedText(text);
            run.Font.Name = state.Font;
            run.Font.Size = state.Size;
            run.Font.Bold = state.Bold;
            run.Font.Italic = state.Italic;
            if (state.Underline)
                run.Font.Underline = Underline.Single;
            if (state.Color != null)
                run.Font.Color = state.Color.Value;
        }

        private void AddBookmark(string name, Target target)
        {
            if (target.Current != null)
                target.Current.AddBookmark(name);
            else
                pendingBookmarks.Add(name);
        }

        private Paragraph EnsureParagraph(Target target, State state)
        {
            return target.Current ?? StartParagraph(target, state);
        }

        private Paragraph StartParagraph(Target target, State state)
        {
            var paragraph = NewParagraph(target, state);
            if (target.Prefix != null)
            {
                paragraph.Format.FirstLineIndent = -12;
                var run = paragraph.AddFormattedText(target.Prefix);
                run.Font.Size = state.Size;
                target.Prefix = null;
            }
            return paragraph;
        }

        private Paragraph NewParagraph(Target target, State state)
        {
            var paragraph = target.Cell != null ? target.Cell.AddParagraph() : target.Section.AddParagraph();
            paragraph.Format.Alignment = state.Alignment;
            paragraph.Format.Font.Name = state.Font;
            paragraph.Format.Font.Size = state.Size;
            var block = target.Block;
            if (block != null)
            {
                paragraph.Format.LeftIndent = block.Indent;
                paragraph.Format.RightIndent = block.RightIndent;
                // Only the first paragraph of a block takes its top margin.
                paragraph.Format.SpaceBefore = block.SpaceBefore;
                block.SpaceBefore = 0;
                if (block.Background != null)
                    paragraph.Format.Shading.Color = block.Background.Value;
                if (block.BorderColor != null && block.BorderWidth > 0)
                {
                    paragraph.Format.Borders.Width = block.BorderWidth;
                    paragraph.Format.Borders.Color = block.BorderColor.Value;
                }
            }
            else
                paragraph.Format.LeftIndent = state.Indent;
            foreach (var name in pendingBookmarks)
                paragraph.AddBookmark(name);
            pendingBookmarks.Clear();
            target.Current = paragraph;
            target.Last = paragraph;
            target.LastWasSpace = true;
            return paragraph;
        }

        private static void EndParagraph(Target target)
        {
            target.Current = null;
            target.LastWasSpace = true;
        }

        private void AddTable(HtmlNode node, State state, Target target)
        {
            EndParagraph(target);
            var rows = node.Descendants("tr").Where(tr => tr.Ancestors("table").FirstOrDefault() == node).ToList();
            var cellsPerRow = rows.Select(tr => tr.ChildNodes.Where(IsCell).ToList()).ToList();
            // Only colspan is counted; rowspan is never read. A cell that spans rows takes a
            // single row here, and the next rows' cells are placed from column 0, so they shift
            // left. HtmlRenderer honours rowspan when it builds the table grid.
            int columns = cellsPerRow.Select(cells => cells.Sum(c => Math.Max(1, c.GetAttributeValue("colspan", 1)))).DefaultIfEmpty(0).Max();
            if (columns == 0)
                return;

            var table = target.Section.AddTable();
            var border = node.GetAttributeValue("border", "0");
            var style = node.GetAttributeValue("style", "") ?? "";
            if (border != "0" || style.Contains("border"))
                table.Borders.Width = 0.5;
            double width = contentWidth - (target.Block != null ? target.Block.Indent : state.Indent);
            for (int c = 0; c < columns; c++)
                table.AddColumn(Unit.FromPoint(width / columns));

            for (int r = 0; r < rows.Count; r++)
            {
                var row = table.AddRow();
                var rowState = state.Clone();
                var rowBlock = new BlockFormat();
                ApplyCss(rows[r].GetAttributeValue("style", null), rowState, rowBlock);
                int column = 0;
                foreach (var cellNode in cellsPerRow[r])
                {
                    if (column >= columns)
                        break;
                    var cell = row.Cells[column];
                    int span = Math.Max(1, cellNode.GetAttributeValue("colspan", 1));
                    if (span > 1)
                        cell.MergeRight = Math.Min(span, columns - column) - 1;
                    var cellState = rowState.Clone();
                    var cellBlock = new BlockFormat();
                    ApplyTag(cellNode.Name.ToLowerInvariant(), cellNode, cellState, cellBlock);
                    ApplyCss(cellNode.GetAttributeValue("style", null), cellState, cellBlock);
                    cellState.Indent = 0;
                    var background = cellBlock.Background ?? rowBlock.Background;
                    if (background != null)
                        cell.Shading.Color = background.Value;
                    var cellTarget = new Target { Section = target.Section, Cell = cell };
                    var anchor = AnchorName(cellNode);
                    if (anchor != null)
                        pendingBookmarks.Add(anchor);
                    Walk(cellNode, cellState, cellTarget);
                    if (pendingBookmarks.Count > 0)
                        StartParagraph(cellTarget, cellState);
                    column += span;
                }
            }
            target.Last = null;
        }

        private static bool IsCell(HtmlNode n)
        {
            return n.NodeType == HtmlNodeType.Element && (n.Name == "td" || n.Name == "th");
        }

        private void AddImage(HtmlNode node, State state, Target target)
        {
            var src = node.GetAttributeValue("src", null);
            if (string.IsNullOrEmpty(src))
                return;
            src = HtmlEntity.DeEntitize(src);
            config.OnImageLoad(src);
            byte[] data;
            try
            {
                data = LoadImage(src);
            }
            catch (Exception ex)
            {
                config.OnRenderError("Failed to load image '" + src + "': " + ex.Message, ex);
                return;
            }
            if (ImageSource.ImageSourceImpl == null)
                ImageSource.ImageSourceImpl = new PdfSharpCore.Utils.ImageSharpImageSource<SixLabors.ImageSharp.PixelFormats.Rgba32>();
            try
            {
                // The size is read here so that a broken image is reported instead of failing
                // the whole layout later.
                int pixelWidth, pixelHeight;
                using (var image = SixLabors.ImageSharp.Image.Load(data))
                {
                    pixelWidth = image.Width;
                    pixelHeight = image.Height;
                }
                double w = ParseLength(node.GetAttributeValue("width", ""), state.Size) ?? pixelWidth * 0.75;
                double h = ParseLength(node.GetAttributeValue("height", ""), state.Size) ?? w * pixelHeight / pixelWidth;
                if (w > contentWidth)
                {
                    h = h * contentWidth / w;
                    w = contentWidth;
                }
                var name = "img" + Guid.NewGuid().ToString("N");
                var picture = EnsureParagraph(target, state).AddImage(ImageSource.FromBinary(name, () => data));
                picture.Width = Unit.FromPoint(w);
                picture.Height = Unit.FromPoint(h);
                picture.LockAspectRatio = false;
                target.LastWasSpace = false;
            }
            catch (Exception ex)
            {
                config.OnRenderError("Failed to load image '" + src + "': " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Only base64 data URIs and file paths or file URIs are read. An http or https src is not
        /// a file URI, so it goes to File.ReadAllBytes, which throws, and AddImage reports that as
        /// a render error. HtmlRenderer downloads web images instead.
        /// </summary>
        private static byte[] LoadImage(string src)
        {
            if (src.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            {
                int comma = src.IndexOf(',');
                if (comma < 0 || src.IndexOf(";base64", 0, comma, StringComparison.OrdinalIgnoreCase) < 0)
                    throw new FormatException("Only base64 data URIs are supported");
                return Convert.FromBase64String(src.Substring(comma + 1));
            }
            Uri uri;
            if (Uri.TryCreate(src, UriKind.Absolute, out uri) && uri.IsFile)
                return File.ReadAllBytes(uri.LocalPath);
            return File.ReadAllBytes(src);
        }
    }
}
