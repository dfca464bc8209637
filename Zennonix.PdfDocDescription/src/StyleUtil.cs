/*
 * Turns a ParagraphStyle and its font into an inline CSS declaration string, converting the hex
 * color strings into CSS rgb or rgba values along the way.
 */
using System;
using System.Text;

using Zennonix.PdfDocDescription.TextProperties;

namespace Zennonix.PdfDocDescription
{
    public static class StyleUtil
    {
        /// <summary>
        /// A null style gives an empty string; otherwise each property found becomes one
        /// "name:value;" pair appended in a fixed order.
        /// </summary>
        public static string ParagraphStyleToHtmlStyle(ParagraphStyle style)
        {
            StringBuilder builder = new StringBuilder();

            if (style != null)
            {
                if (!string.IsNullOrEmpty(style.BackgroundColor))
                {
                    builder.AppendFormat("background-color:{0};", GetStyleColor(style.BackgroundColor));
                }

                if (!string.IsNullOrEmpty(style.BorderColor))
                {
                    builder.AppendFormat("border:{0}px solid {1};", style.BorderWidth, GetStyleColor(style.BorderColor));
                }


                // Family, weight and style are written whenever a font is present, even if Name is
                // null, which yields "font-family:;".
                if (style.Font != null)
                {
                    builder.AppendFormat("font-family:{0};", style.Font.Name);
                    builder.AppendFormat("font-weight:{0};", style.Font.Bold ? "bold" : "normal");
                    builder.AppendFormat("font-style:{0};", style.Font.Italic ? "italic" : "normal");

                    // Size zero or below is left out, so the browser's inherited size applies.
                    if (style.Font.Size > 0)
                    {
                        builder.AppendFormat("font-size:{0}pt;", style.Font.Size);
                    }


                    if (!string.IsNullOrEmpty(style.Font.Color))
                    {
                        builder.AppendFormat("color:{0};", GetStyleColor(style.Font.Color));
                    }
                }

                // Indents and margins are always written, including zeros, in px units.
                builder.AppendFormat("margin-left:{0}px;", style.LeftIndent);
                builder.AppendFormat("margin-top:{0}px;", style.MarginTop);
                builder.AppendFormat("margin-bottom:{0}px;", style.MarginBottom);
                builder.AppendFormat("margin-right:{0}px;", style.RightIndent);

                if (!string.IsNullOrEmpty(style.TextAlignment))
                {
                    builder.AppendFormat("text-align:{0};", style.TextAlignment.ToLowerInvariant());
                }
            }

            

            return builder.ToString();
        }

        /// <summary>
        /// An 8-character string is read as alpha then red, green, blue: "80FF0000" gives
        /// rgba(255,0,0,128), with alpha kept as 0–255 and placed last. Any other length reads red,
        /// green, blue from positions 0, 2 and 4, so "00FF00" gives rgb(0,255,0) and a short "FF"
        /// gives rgb(255,0,0) because missing digits count as 0.
        /// </summary>
        public static string GetStyleColor(string colorString)
        {
            if (colorString.Length == 8)
            {
                return string.Format("rgba({0},{1},{2},{3})", GetDecimal(colorString, 2), GetDecimal(colorString, 4), GetDecimal(colorString, 6), GetDecimal(colorString, 0));
            }
            else
                return string.Format("rgb({0},{1},{2})", GetDecimal(colorString, 0), GetDecimal(colorString, 2), GetDecimal(colorString, 4));
        }

        /// <summary>
        /// Parses up to two hex digits starting at start and returns their value as an invariant
        /// decimal string; a start at or past the end returns "0", and a non-hex character such as
        /// a leading '#' throws FormatException.
        /// </summary>
        public static string GetDecimal(string hexString, int start)
        {
            const string _hexDigits = "0123456789ABCDEF";

            int value = 0;

            for (int n = start; n < hexString.Length && n < start + 2; n++)
            {
                // Digits match in either case; any other character is an error.
                int digitValue = _hexDigits.IndexOf(char.ToUpperInvariant(hexString[n]));
                if (digitValue < 0)
                    throw new FormatException("Invalid hex digit in '" + hexString + "'");

                // Shifting one hex digit left before adding the next turns "A1" into 10*16+1 =
                // 161.
                value = (value << 4) + digitValue;
            }

            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
