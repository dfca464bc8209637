/*
 * Declares the delegate signature for handlers of text events, taking TextEventArgs.
 */
namespace SoldeNex.Net.Core.Log
{
    public delegate void TextEventHandler(object sender, TextEventArgs e);
}
