/*
 * Contract for the log pane's presenter. It takes a StringLog, exposes its entries as LogEntry
 * items filtered by three severity flags and a display filter, and can clear them.
 */
using System.Collections.Generic;
using Ninject.Framework.WinForms;
using SoldeNex.Net.Core.Log;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    public interface ILogPresenter : IPresenter
    {
        StringLog Log { set; }
        int MaxLines { get; }
        IEnumerable<LogEntry> Text { get; }
        bool ShowErrors { get; set; }
        bool ShowWarnings { get; set; }
        bool ShowMessages { get; set; }
        string DisplayFilter { get; set; }
        void Clear();
    }
}
