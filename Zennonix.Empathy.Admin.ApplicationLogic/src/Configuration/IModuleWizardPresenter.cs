/*
 * Wizard presenter whose only member is a read-only sequence of ModuleBlock values.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
	public interface IModuleWizardPresenter : Ninject.Framework.WinForms.IPresenter
	{
		IEnumerable<ModuleBlock> Modules { get; }
	}
}
