// Replaces TheArtOfDev.HtmlRenderer.Core.Entities.HtmlImageLoadEventArgs of HtmlRenderer.PdfSharp (not served).
using System;

namespace TheArtOfDev.HtmlRenderer.Core.Entities
{
    /// <summary>
    /// Raised before an img element's source is loaded.
    /// </summary>
    public sealed class HtmlImageLoadEventArgs : EventArgs
    {
        public HtmlImageLoadEventArgs(string src)
        {
            Src = src;
        }

        public string Src { get; private set; }
    }
}
