/*
 * Turns URL-encoded text back into a string, accepting %XX byte escapes and %uXXXX character
 * escapes and optionally mapping '+' to a space. Consecutive %XX bytes collect in a MemoryStream
 * and are decoded together as UTF-8 only when another kind of token or the end of input arrives,
 * so multi-byte characters survive. Malformed escapes are copied through literally.
 */
using System;
using System.Globalization;
using System.IO;

namespace SoldeNex.Net.Core.Http
{
    using System.Text;

    public static class HttpDecoder
    {
        private static readonly Encoding encoding = Encoding.UTF8;

        /// <summary>
        /// Decodes an urlencoded string
        /// </summary>
        public static string Decode(string encodedText, bool decodePlus)
        {
            if (encodedText == null)
                throw new ArgumentNullException("encodedText");

            var decodedText = new StringBuilder();

            int length = encodedText.Length;
            MemoryStream bytes = new MemoryStream();
            for (int i = 0; i < length; i++)
            {
                // A '%' needs at least two following characters to count as an escape; one closer
                // to the end falls to the literal branch.
                if (encodedText[i] == '%' && i + 2 < length)
                {
                    int value;
                    // The %u form needs four hex digits after the u; e.g. "%u0041" yields 'A' and
                    // moves i past the six-character token.
                    if (encodedText[i + 1] == 'u' && i + 5 < length &&
                        int.TryParse(encodedText.Substring(i + 2, 4), NumberStyles.HexNumber,
                                     NumberFormatInfo.InvariantInfo, out value))
                    {
                        if (bytes.Length > 0)
                        {
                            decodedText.Append(encoding.GetChars(bytes.GetBuffer(), 0, (int) bytes.Length));
                            bytes.SetLength(0);
                        }
                        decodedText.Append((char) value);
                        i += 5;
                    }
                    else if (int.TryParse(encodedText.Substring(i + 1, 2), NumberStyles.HexNumber,
                                          NumberFormatInfo.InvariantInfo, out value))
                    {
                        // Bytes wait here because one UTF-8 character can span several escapes:
                        // "%C3%A9" buffers 0xC3 and 0xA9, later decoded as 'é'.
                        bytes.WriteByte((byte) value);
                        i += 2;
                    }
                    else
                    {
                        if (bytes.Length > 0)
                        {
                            decodedText.Append(encoding.GetChars(bytes.GetBuffer(), 0, (int) bytes.Length));
                            bytes.SetLength(0);
                        }
                        // An invalid escape such as "%zz" keeps the '%' and lets the following
                        // characters be copied one by one.
                        decodedText.Append('%');
                    }
                }
                else
                {
                    // Pending bytes are flushed before any literal character so the output keeps
                    // the input's order.
                    if (bytes.Length > 0)
                    {
                        decodedText.Append(encoding.GetChars(bytes.GetBuffer(), 0, (int) bytes.Length));
                        bytes.SetLength(0);
                    }
                    if (decodePlus && encodedText[i] == '+')
                    {
                        decodedText.Append(' ');
                    }
                    else
                    {
                        decodedText.Append(encodedText[i]);
                    }
                }
            }
            // Bytes still buffered when input ends would otherwise be dropped.
            if (bytes.Length > 0)
            {
                decodedText.Append(encoding.GetChars(bytes.GetBuffer(), 0, (int) bytes.Length));
            }
            bytes.Dispose();
            return decodedText.ToString();
        }
    }
}
