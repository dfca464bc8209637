/*
 * A non-modal window contract built from Form-shaped members, plus a refresh of the sessions it
 * shows.
 */
using System.Windows.Forms;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Reporting
{
    public interface IPopupConnectSessionAnalyzerView
    {
        bool IsDisposed { get; }
        FormWindowState WindowState { get; set; }

        void Show();
        void Activate();
        void RefreshSessions();
    }
}
