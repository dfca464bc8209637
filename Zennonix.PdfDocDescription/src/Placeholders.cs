/*
 * Dictionary from string keys to string values, with constants giving the short keys for page
 * number, page count, local date and UTC date.
 */
using System.Collections.Generic;

using MigraDocCore.DocumentObjectModel;

namespace Zennonix.PdfDocDescription
{
    class Placeholders : Dictionary<string, string>
    {
        public const string PageNumber = "p";
        public const string PageCount = "n";
        public const string LocalDate = "ld";
        public const string UtcDate = "ud";

        public Placeholders()
        {
        }
    }
}
