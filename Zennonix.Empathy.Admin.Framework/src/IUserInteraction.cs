/*
 * Declares a Windows Forms contract for interacting with the user: confirming, notifying,
 * delivering messages or exceptions, saving, loading and showing log info. Most members take a
 * localization key base plus format arguments.
 */
using System.Windows.Forms;

namespace Zennonix.Empathy.Admin.Framework
{
    public interface IUserInteraction
    {
        DialogResult LastResult { get; }

        bool Confirm( string localizationKeyBase, params object[] args );

        void Notify( string localizationKeyBase, params object[] args );

        void Deliver( string localizationKeyBase, object message, params object[] args );

        /// <summary>
        /// Unlike the other members, this takes no localization key or format arguments.
        /// </summary>
        void Deliver( System.Exception exception );

        string Save( string localizationKeyBase, params object[] args );

        string Load( string localizationKeyBase, params object[] args );

        void ShowLogInfo( string localizationKeyBase, object message, params object[] args );
    }
}
