/*
 * Handler signature for events that pass a ContentUpdatingEventArgs holding the file name.
 */
namespace Zennonix.Empathy.Admin.Data.Media
{
    public delegate void ContentUpdatingEventHandler(object sender, ContentUpdatingEventArgs eventArgs);
}
