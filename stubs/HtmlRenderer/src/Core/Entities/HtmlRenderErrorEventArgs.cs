// Replaces TheArtOfDev.HtmlRenderer.Core.Entities.HtmlRenderErrorEventArgs of HtmlRenderer.PdfSharp (not served).
using System;

namespace TheArtOfDev.HtmlRenderer.Core.Entities
{
    /// <summary>
    /// Raised for markup or images the renderer could not handle; rendering goes on.
    /// </summary>
    public sealed class HtmlRenderErrorEventArgs : EventArgs
    {
        public HtmlRenderErrorEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; private set; }

        public Exception Exception { get; private set; }
    }
}
