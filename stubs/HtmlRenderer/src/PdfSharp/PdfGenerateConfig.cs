// Replaces TheArtOfDev.HtmlRenderer.PdfSharp.PdfGenerateConfig of HtmlRenderer.PdfSharp (not served).
using System;
using PdfSharpCore;
using PdfSharpCore.Drawing;
using TheArtOfDev.HtmlRenderer.Core.Entities;

namespace TheArtOfDev.HtmlRenderer.PdfSharp
{
    /// <summary>
    /// Page size, orientation and margins (points) of the pages PdfGenerator adds, and the events
    /// it raises while rendering.
    /// </summary>
    public sealed class PdfGenerateConfig
    {
        public PdfGenerateConfig()
        {
            PageSize = PageSize.A4;
            PageOrientation = PageOrientation.Portrait;
        }

        public PageSize PageSize { get; set; }

        public PageOrientation PageOrientation { get; set; }

        /// <summary>
        /// Used instead of PageSize when PageSize is Undefined; width and height in points.
        /// </summary>
        public XSize ManualPageSize { get; set; }

        public int MarginTop { get; set; }

        public int MarginBottom { get; set; }

        public int MarginLeft { get; set; }

        public int MarginRight { get; set; }

        public event EventHandler<HtmlRenderErrorEventArgs> RenderError;

        public event EventHandler<HtmlImageLoadEventArgs> ImageLoad;

        public event EventHandler<BookmarkEventArgs> BookmarkCreated;

        internal void OnRenderError(string message, Exception exception)
        {
            var handler = RenderError;
            if (handler != null)
                handler(this, new HtmlRenderErrorEventArgs(message, exception));
        }

        internal void OnImageLoad(string src)
        {
            var handler = ImageLoad;
            if (handler != null)
                handler(this, new HtmlImageLoadEventArgs(src));
        }

        internal void OnBookmarkCreated(int pageIndex, string name)
        {
            var handler = BookmarkCreated;
            if (handler != null)
                handler(this, new BookmarkEventArgs(pageIndex, name));
        }

        /// <summary>
        /// Width and height of the page in points, orientation applied.
        /// </summary>
        internal XSize GetPageSize()
        {
            if (PageSize == PageSize.Undefined && ManualPageSize.Width > 0 && ManualPageSize.Height > 0)
                return ManualPageSize;
            var size = PageSizeConverter.ToSize(PageSize == PageSize.Undefined ? PageSize.A4 : PageSize);
            if (PageOrientation == PageOrientation.Landscape)
                return new XSize(size.Height, size.Width);
            return size;
        }
    }
}
