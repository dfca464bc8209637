/*
 * Declares a delegate for file-deletion events and the reasons a deletion is reported.
 */
namespace SoldeNex.Net.Core.Log
{
    public delegate void DeleteFileEventHandler(object sender, DeleteFileEventArgs e);

    public enum DeleteFileReason
    {
        Unknown, // 0
        SizeLimitReached, // 1
        NumberOfFilesLimitReached, // 2
    }
}
