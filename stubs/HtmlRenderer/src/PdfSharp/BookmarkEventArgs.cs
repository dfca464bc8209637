// Replaces TheArtOfDev.HtmlRenderer.PdfSharp.BookmarkEventArgs of the HTML renderer DocumentWriter calls (not served).
using System;

namespace TheArtOfDev.HtmlRenderer.PdfSharp
{
    /// <summary>
    /// A heading or anchor was laid out: PageNumber is the 0-based index of the page within the
    /// generated document, BookmarkName the HTML-encoded name.
    /// </summary>
    public sealed class BookmarkEventArgs : EventArgs
    {
        public BookmarkEventArgs(int pageNumber, string bookmarkName)
        {
            PageNumber = pageNumber;
            BookmarkName = bookmarkName;
        }

        public int PageNumber { get; private set; }

        public string BookmarkName { get; private set; }
    }
}
