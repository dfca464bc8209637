/*
 * Edits a tenant's waiting-time formula, either the general one or one group's own, in a docked
 * view backed by a presenter. The first list entry is an empty string shown as "All groups".
 * Selecting an entry runs ShowFormula, which writes the group id (0 for the general entry) and its
 * template into the presenter and then fills the editor. Save and Reset act on the presenter's
 * current group id, reload the templates and rebuild the list, so the "*" markers and the state
 * label are refreshed. Check only compiles the editor text and saves nothing.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Tools;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The waiting-time formula of the selected tenant: the general one and the group-specific
	/// ones (marked *), saved or reset per group, and checked by compiling it.
	/// </summary>
	public class WaitingTimeFormulaView : PresentedDockContent<IWaitingTimeFormulaPresenter>, IWaitingTimeFormulaView
	{
		private readonly ListBox groupList;
		private readonly Label stateLabel;
		private readonly TextBox formulaBox;
		private readonly TextBox checkResultBox;

		public WaitingTimeFormulaView()
		{
			Text = "Waiting time formula";

			var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
			bar.Controls.Add(MediaViewLayout.Button("saveButton", "Save", OnSave));
			bar.Controls.Add(MediaViewLayout.Button("resetButton", "Reset", OnReset));
			// Rebuilding the list refills the editor from the presenter, so any unsaved text in
			// the editor is replaced.
			bar.Controls.Add(MediaViewLayout.Button("reloadButton", "Reload", () => { Presenter.ReloadFormulaTemplates(); ShowGroups(); }));
			bar.Controls.Add(MediaViewLayout.Button("checkButton", "Check", OnCheck));

			groupList = new ListBox { Name = "groupList", Dock = DockStyle.Left, Width = 200, FormattingEnabled = true };
			groupList.Format += (sender, e) =>
			{
				var group = e.ListItem as IGroup;
				// The empty-string entry is not an IGroup, so it shows as "All groups". The
				// asterisk is worked out again each time an entry is formatted, from the templates
				// the presenter loaded last.
				e.Value = group == null ? "All groups" : group.Name + (Presenter.ExistsGroupspecificTemplate(group.Id) ? " *" : "");
			};
			groupList.SelectedIndexChanged += (sender, e) => ShowFormula();
			stateLabel = new Label { Name = "stateLabel", Dock = DockStyle.Top, Height = 22 };
			formulaBox = new TextBox { Name = "formulaBox", Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, AcceptsTab = true, Font = new Font(FontFamily.GenericMonospace, 9f) };
			checkResultBox = new TextBox { Name = "checkResultBox", Dock = DockStyle.Bottom, Height = 80, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

			Controls.Add(formulaBox);
			Controls.Add(checkResultBox);
			Controls.Add(stateLabel);
			Controls.Add(groupList);
			Controls.Add(bar);
		}

		protected override void OnPresenterConnected(IWaitingTimeFormulaPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			ShowGroups();
		}

		/// <summary>
		/// Lists the general entry and the groups, keeping the current group selected.
		/// </summary>
		private void ShowGroups()
		{
			// Read before the refill, because selection changes during the refill run ShowFormula,
			// which overwrites CurrentGroupId.
			var groupId = Presenter.CurrentGroupId;
			groupList.BeginUpdate();
			groupList.Items.Clear();
			// Index 0 holds the general formula. ShowFormula maps this non-group item to group id
			// 0.
			groupList.Items.Add("");
			foreach (var group in Presenter.Groups)
			{
				groupList.Items.Add(group);
				if (group.Id == groupId)
					groupList.SelectedItem = group;
			}
			groupList.EndUpdate();
			// If the remembered group is no longer listed, or the id was 0, the general entry is
			// selected.
			if (groupList.SelectedIndex < 0)
				groupList.SelectedIndex = 0;
			// Called directly so the editor and the state label match the final selection,
			// whatever selection events fired before.
			ShowFormula();
		}

		private void ShowFormula()
		{
			var group = groupList.SelectedItem as IGroup;
			Presenter.CurrentGroupId = group != null ? group.Id : 0;
			// For example, group id 5 loads GetTemplate(5), while the general entry loads
			// FormulaTemplate.
			Presenter.CurrentTemplate = group != null ? Presenter.GetTemplate(group.Id) : Presenter.FormulaTemplate;
			formulaBox.Text = Presenter.CurrentTemplate;
			if (group == null)
				stateLabel.Text = Presenter.IsDefaultTemplate() ? "The server's default formula." : "The tenant's own formula.";
			else
				stateLabel.Text = Presenter.ExistsGroupspecificTemplate(group.Id) ? "The group's own formula." : "The group uses the general formula.";
			checkResultBox.Text = "";
		}

		private void OnSave()
		{
			// The editor text, not the loaded template, is stored under CurrentGroupId; id 0
			// stores the general formula.
			Presenter.CurrentTemplate = formulaBox.Text;
			Presenter.SaveTemplate(Presenter.CurrentTemplate, Presenter.CurrentGroupId);
			Presenter.ReloadFormulaTemplates();
			ShowGroups();
		}

		private void OnReset()
		{
			Presenter.ResetTemplate(Presenter.CurrentGroupId);
			Presenter.ReloadFormulaTemplates();
			ShowGroups();
		}

		private void OnCheck()
		{
			Cursor = Cursors.WaitCursor;
			try
			{
				// Only SyntaxErrorException is reported in the box. Other exceptions propagate,
				// and the finally block still restores the cursor.
				WaitingFormulaCompiler.Compile(formulaBox.Text);
				checkResultBox.Text = "The formula compiles.";
			}
			catch (SyntaxErrorException ex)
			{
				checkResultBox.Text = ex.Message;
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}
	}
}
