/*
 * A module catalogue in which each change of the filter text reloads the presenter's modules and
 * lists them sorted by name. The selection drives both the presenter's CurrentModule and the
 * FieldEditor. New adds a created module to the list and selects it. Save saves the current module
 * and rebuilds the list with that module selected again by Id, and Delete deletes it and rebuilds
 * the list with nothing selected.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The module catalogue: the modules whose name contains the filter and the fields of the
	/// selected one.
	/// </summary>
	public class ModuleEditorView : PresentedDockContent<IModuleEditorPresenter>, IModuleEditorView
	{
		private readonly TextBox filterBox;
		private readonly ListBox moduleList;
		private readonly FieldEditor editor;

		public ModuleEditorView()
		{
			Text = "Module catalogue";

			filterBox = new TextBox { Name = "filterBox", Width = 160 };
			// Every keystroke reloads from the presenter and clears the selection.
			filterBox.TextChanged += (sender, e) => ShowModules(null);
			var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
			bar.Controls.Add(new Label { Text = "Filter:", AutoSize = true, Margin = new Padding(3, 8, 3, 0) });
			bar.Controls.Add(filterBox);
			bar.Controls.Add(MediaViewLayout.Button("newButton", "New", OnNew));
			bar.Controls.Add(MediaViewLayout.Button("saveButton", "Save", OnSave));
			bar.Controls.Add(MediaViewLayout.Button("deleteButton", "Delete", OnDelete));

			moduleList = new ListBox { Name = "moduleList", Dock = DockStyle.Left, Width = 220, DisplayMember = "Name" };
			moduleList.SelectedIndexChanged += (sender, e) =>
			{
				// A cleared selection gives null to both the presenter and the editor.
				Presenter.CurrentModule = moduleList.SelectedItem as IModule;
				editor.Edited = Presenter.CurrentModule;
			};
			editor = new FieldEditor(typeof(IModule), "Name", "Description", "ScriptPath", "ClassName", "InstanceName") { Dock = DockStyle.Fill };

			Controls.Add(editor);
			Controls.Add(moduleList);
			Controls.Add(bar);
		}

		protected override void OnPresenterConnected(IModuleEditorPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			ShowModules(null);
		}

		private void ShowModules(IModule select)
		{
			Presenter.ReloadModules(filterBox.Text);
			moduleList.BeginUpdate();
			moduleList.Items.Clear();
			foreach (var module in Presenter.Modules.OrderBy(m => m.Name))
			{
				moduleList.Items.Add(module);
			}
			moduleList.EndUpdate();
			// Reselects by Id rather than by reference, so the saved module is found among the
			// reloaded objects. If the filter now excludes it, nothing is selected.
			moduleList.SelectedItem = select == null ? null : moduleList.Items.Cast<IModule>().FirstOrDefault(m => m.Id == select.Id);
			// Set here so the presenter and the editor follow the final selection, or null when
			// nothing is selected.
			Presenter.CurrentModule = moduleList.SelectedItem as IModule;
			editor.Edited = Presenter.CurrentModule;
		}

		private void OnNew()
		{
			var module = Presenter.CreateModule();
			// Added to the list directly. Selecting it raises SelectedIndexChanged, which makes it
			// current and puts it in the editor.
			moduleList.Items.Add(module);
			moduleList.SelectedItem = module;
		}

		private void OnSave()
		{
			var module = Presenter.CurrentModule;
			// Kept in a local because ShowModules resets CurrentModule; the local is then used to
			// select the module again.
			if (module == null)
				return;
			Presenter.SaveModule();
			ShowModules(module);
		}

		private void OnDelete()
		{
			if (Presenter.CurrentModule == null)
				return;
			Presenter.DeleteModule();
			ShowModules(null);
		}
	}
}
