/*
 * View contract for the log pane: full redraw, or append one entry.
 */
using Ninject.Framework.WinForms;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    public interface ILogView : IView
    {
        void Redraw();
        void Append(LogEntry entry);
    }
}
