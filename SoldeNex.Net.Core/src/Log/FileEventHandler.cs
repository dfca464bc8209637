/*
 * Declares the delegate signature for handlers of file events, taking FileEventArgs.
 */
using SoldeNex.Net.Core.Security;

namespace SoldeNex.Net.Core.Log
{
    public delegate void FileEventHandler(object sender, FileEventArgs e);
}
