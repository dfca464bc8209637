/*
 * Creates message boxes whose texts are keyed by a localization key base and take the given
 * arguments, with optional buttons and icon.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System.Windows.Forms;

    public interface IMessageBoxFactory
    {
        IMessageBox Create(string localizationKeyBase, params object[] args);

        IMessageBox Create(MessageBoxButtons buttons, string localizationKeyBase, params object[] args);

        IMessageBox Create(MessageBoxIcon icon, MessageBoxButtons buttons, string localizationKeyBase, params object[] args);
    }
}
