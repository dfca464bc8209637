/*
 * Wizard view that exposes its own ModuleBlock sequence and opens modally over an owner window
 * through ShowDialog.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
	public interface IModuleWizardView : Ninject.Framework.WinForms.IView
	{
		IEnumerable<ModuleBlock> Modules { get; }

		DialogResult ShowDialog(IWin32Window owner); 
	}
}
