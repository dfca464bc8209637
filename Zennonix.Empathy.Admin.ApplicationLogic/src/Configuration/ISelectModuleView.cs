/*
 * Module picker dialog that takes candidate modules through SetAvailableModules, opens modally
 * over an owner window and exposes the choice as SelectedModule.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ISelectModuleView
    {
        IModule SelectedModule { get; }

        void SetAvailableModules(IEnumerable<IModule> modules);

        DialogResult ShowDialog(IWin32Window owner);
    }
}
