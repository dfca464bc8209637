using System;

using Zennonix.PdfDocDescription;

namespace Zennonix.Empathy.WebService.Configuration
{
    /// <summary>
    /// A content entry of the chat transcript document, with the kind of transcript content it
    /// stands for.
    /// </summary>
    [Serializable]
    public class ChatTranscriptContentConfiguration : DocumentContent
    {
        public ChatTranscriptContentConfiguration()
        {
        }

        /// <summary>
        /// Copies a plain content entry; the transcript content type starts as PlainText.
        /// </summary>
        public ChatTranscriptContentConfiguration(DocumentContent content)
        {
            BookmarkName = content.BookmarkName;
            TemplatePageIndex = content.TemplatePageIndex;
            MarginTop = content.MarginTop;
            MarginBottom = content.MarginBottom;
            MarginLeft = content.MarginLeft;
            MarginRight = content.MarginRight;
            Header = content.Header;
            PageFooter = content.PageFooter;
            TextContent = content.TextContent;
            ContentType = content.ContentType;
            ExternalDocumentPath = content.ExternalDocumentPath;
        }

        public ChatTranscriptContentType ChatTranscriptContentType { get; set; }
    }
}
