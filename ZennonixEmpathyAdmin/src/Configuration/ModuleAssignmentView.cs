/*
 * Lists a tenant's module assignments sorted by module name, and edits the Load, LogLevel and
 * Parameters of the selected one in a FieldEditor. Selecting a row makes that module both the
 * presenter's CurrentModule and the editor's object, so Add, Remove and Save act on it through the
 * presenter. Setting the presenter also sets its View, and the presenter passes the modules in
 * through Show.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// Part of the tenant editor: the modules of one client type assigned to the tenant, with
	/// Add, Remove and the selected module's settings saved.
	/// </summary>
	public class ModuleAssignmentView : UserControl, IModuleAssignmentView
	{
		private readonly ListView moduleList;
		private readonly FieldEditor fields;
		private IModuleAssignmentPresenter presenter;

		public ModuleAssignmentView()
		{
			moduleList = new ListView { Name = "moduleList", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
			moduleList.Columns.Add("Module", 200);
			moduleList.Columns.Add("Load", 60);
			moduleList.Columns.Add("Log level", 70);
			// With no row selected, both the presenter and the editor get null.
			moduleList.SelectedIndexChanged += (sender, e) => fields.Edited = Presenter.CurrentModule = Selected;

			fields = new FieldEditor(typeof(EmpathyTenantModule), "Load", "LogLevel", "Parameters") { Dock = DockStyle.Bottom, Height = 90 };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
			buttons.Controls.Add(MediaViewLayout.Button("addModuleButton", "Add…", () => Presenter.Add()));
			buttons.Controls.Add(MediaViewLayout.Button("removeModuleButton", "Remove", () => Presenter.Remove()));
			buttons.Controls.Add(MediaViewLayout.Button("saveModuleButton", "Save", () => Presenter.Save()));

			Controls.Add(moduleList);
			Controls.Add(fields);
			Controls.Add(buttons);
		}

		public IModuleAssignmentPresenter Presenter
		{
			get { return presenter; }
			set
			{
				presenter = value;
				presenter.View = this;
			}
		}

		public void Show(IEnumerable<ITenantModule> modules, ILocalizationService localizationService)
		{
			moduleList.BeginUpdate();
			moduleList.Items.Clear();
			// A null sequence shows an empty list.
			foreach (var module in (modules ?? new ITenantModule[0]).OrderBy(m => m.TenantModule.Name))
			{
				var name = module.TenantModule.Name;
				// The display name is looked up as "Module" plus the module name; for example, a
				// module named X is looked up as "ModuleX". If the lookup gives null, the raw name
				// is shown.
				moduleList.Items.Add(new ListViewItem(new[] { localizationService.GetText("Module" + name) ?? name, module.Load ? "yes" : "no", module.LogLevel.ToString() }) { Tag = module });
			}
			moduleList.EndUpdate();
			// A refilled list has no selection, so the current module and the edited object are
			// cleared.
			fields.Edited = Presenter.CurrentModule = null;
		}

		private EmpathyTenantModule Selected
		{
			// One selected row gives its Tag as an EmpathyTenantModule; no selection gives null.
			get { return moduleList.SelectedItems.Count == 1 ? (EmpathyTenantModule)moduleList.SelectedItems[0].Tag : null; }
		}
	}
}
