/*
 * Kind of text content, either plain text or HTML, numbered 0 and 1.
 */
namespace Zennonix.PdfDocDescription
{
    public enum TextContentType
    {
        Text = 0,
        Html = 1
    }
}
