/*
 * Presenter contract for the start page: refreshes its menu strip and tile controls, and
 * broadcasts with event arguments.
 */
using System;
using System.Windows.Forms;
using Ninject.Framework.WinForms;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    public interface IStartPagePresenter : IPresenter
    {
        void RefreshMenu(ToolStrip menu);
        void RefreshTile(Control control);
        void Broadcast(string channel, EventArgs eventArgs);
    }
}
