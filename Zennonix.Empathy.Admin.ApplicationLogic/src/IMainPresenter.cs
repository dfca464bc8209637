/*
 * Declares what callers can ask of the main window's presenter: the form itself, pane toggling,
 * menu refresh, lookup or focusing of hosted documents, status bar attachment, channel broadcasts,
 * and connection and license operations.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Ninject.Framework.WinForms;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    /// <summary>
    /// Presenter of the main window: menu dispatch, document host, connection and status bar.
    /// </summary>
    public interface IMainPresenter : IPresenter
    {
        Form MainForm { get; }
        void Close();
        void Broadcast(string channelName);
        void ToggleVisibility(MainFormComponent component);
        void RefreshMenu(ToolStripItemCollection menuItems);
        /// <summary>
        /// These two generic members have the same signatures as the ones on IMainView.
        /// </summary>
        IEnumerable<T> FindAllDocuments<T>(Predicate<T> match);
        T FocusDocument<T>(Func<T> creator);
        void AttachStatusBar(StatusControlConfiguration configuration);
        void EstablishConnection();
        void ReleaseConnection();
        void RefreshLicense();
    }
}
