/*
 * Edits the pop-up connect rules of the presenter's tenant. A filter box reloads the rules, and
 * the list shows each rule's group and factor names. The selected rule's group and factor are
 * chosen in two drop-downs that write into the rule object at once; the presenter stores the rule
 * only on Save. The filling flag makes the selection handlers ignore events raised while the view
 * fills its own controls. New factors are created by name and then selected for the current rule.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The pop-up connect rules of the selected tenant: a filtered list, and the selected rule's
	/// group and factor, with new factors added by name.
	/// </summary>
	public class PopupRuleView : PresentedDockContent<IPopupRulePresenter>, IPopupRuleView
	{
		private readonly ToolStripLabel tenantLabel;
		private readonly ListView ruleList;
		private readonly ComboBox groupBox;
		private readonly ComboBox factorBox;
		private readonly TextBox factorNameBox;
		private readonly TableLayoutPanel editor;
		/// <summary>
		/// True only while UpdateAll or ShowRule fills controls; the list and combo handlers do
		/// nothing while it is set.
		/// </summary>
		private bool filling;

		public PopupRuleView()
		{
			Text = "Pop-up scripting";

			tenantLabel = new ToolStripLabel();
			var toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
			toolStrip.Items.AddRange(new ToolStripItem[]
			{
				EditorLayout.Button("New", "newButton", OnNew), EditorLayout.Button("Save", "saveButton", OnSave),
				EditorLayout.Button("Delete", "deleteButton", OnDelete), new ToolStripSeparator(), tenantLabel,
			});

			var filterBox = new TextBox { Name = "filterBox", Dock = DockStyle.Top };
			filterBox.TextChanged += (sender, e) =>
			{
				Presenter.ReloadRules(filterBox.Text);
				UpdateAll();
			};
			ruleList = new ListView { Name = "ruleList", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
			ruleList.Columns.Add("Group", 180);
			ruleList.Columns.Add("Factor", 140);
			ruleList.SelectedIndexChanged += (sender, e) =>
			{
				// Selecting rows in UpdateAll raises this event, so the check keeps it from
				// changing CurrentRule while the view is filling.
				if (!filling)
				{
					Presenter.CurrentRule = ruleList.SelectedItems.Count == 1 ? (PopupConnectRule)ruleList.SelectedItems[0].Tag : null;
					ShowRule();
				}
			};
			var listPanel = new Panel { Dock = DockStyle.Left, Width = 340 };
			listPanel.Controls.Add(ruleList);
			listPanel.Controls.Add(filterBox);

			groupBox = new ComboBox { Name = "groupBox", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
			// Each combo change writes the group Hash or the factor Id into the current rule in
			// memory.
			groupBox.SelectedIndexChanged += (sender, e) => Edit(groupBox, rule => rule.GroupHash = ((Group)groupBox.SelectedItem).Hash);
			factorBox = new ComboBox { Name = "factorBox", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
			factorBox.SelectedIndexChanged += (sender, e) => Edit(factorBox, rule => rule.FactorId = ((PopupConnectFactor)factorBox.SelectedItem).Id);
			factorNameBox = new TextBox { Name = "factorNameBox", Width = 200 };
			var addFactorButton = new Button { Name = "addFactorButton", Text = "Add factor", AutoSize = true };
			addFactorButton.Click += OnAddFactor;
			var newFactorPanel = new FlowLayoutPanel { AutoSize = true };
			newFactorPanel.Controls.AddRange(new Control[] { factorNameBox, addFactorButton });
			editor = EditorLayout.Editor("Group", groupBox, "Factor", factorBox, "New factor", newFactorPanel);

			Controls.Add(editor);
			Controls.Add(new Splitter { Dock = DockStyle.Left });
			Controls.Add(listPanel);
			Controls.Add(toolStrip);
		}

		/// <summary>
		/// Shows the tenant's groups, factors and rules again.
		/// </summary>
		public void UpdateAll()
		{
			// When EditorLayout.Marshal returns true, this call returns at once, leaving the work
			// to that method, which is given UpdateAll itself.
			if (EditorLayout.Marshal(this, UpdateAll))
			{
				return;
			}
			// Set before the combos and list are cleared and refilled, because those steps raise
			// the selection handlers, which would otherwise change CurrentRule or write into it.
			filling = true;
			tenantLabel.Text = "Tenant " + Presenter.GetCurrentSelectedTenantId;
			groupBox.Items.Clear();
			groupBox.Items.AddRange(Presenter.Groups.ToArray());
			factorBox.Items.Clear();
			factorBox.Items.AddRange(Presenter.Factors.ToArray());
			ruleList.Items.Clear();
			foreach (var rule in Presenter.Rules)
			{
				var item = ruleList.Items.Add(new ListViewItem(new[] { Presenter.GetGroupName(rule.GroupHash), Presenter.GetFactorName(rule.FactorId) }) { Tag = rule });
				// The current rule is reselected by reference. If the filter excludes it, no row
				// is selected, but CurrentRule stays and ShowRule still shows it.
				item.Selected = rule == Presenter.CurrentRule;
			}
			filling = false;
			ShowRule();
		}

		protected override void OnPresenterConnected(IPopupRulePresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			connectedPresenter.ReloadRules(string.Empty);
			UpdateAll();
		}

		private void ShowRule()
		{
			var rule = Presenter.CurrentRule;
			filling = true;
			// Matched by Hash and by Id in the presenter's lists; a value with no match leaves its
			// box empty.
			groupBox.SelectedItem = rule == null ? null : Presenter.Groups.FirstOrDefault(g => g.Hash == rule.GroupHash);
			factorBox.SelectedItem = rule == null ? null : Presenter.Factors.FirstOrDefault(f => f.Id == rule.FactorId);
			// With no current rule, the group, factor and new-factor fields are disabled.
			editor.Enabled = rule != null;
			filling = false;
		}

		private void Edit(ComboBox box, Action<PopupConnectRule> change)
		{
			// Ignores the view's own filling, the case of no current rule, and a cleared box, such
			// as the one left by Items.Clear.
			if (!filling && Presenter.CurrentRule != null && box.SelectedItem != null)
			{
				change(Presenter.CurrentRule);
			}
		}

		private void OnNew(object sender, EventArgs e)
		{
			// Made current so the editor shows it. It gets a row only if the presenter's Rules
			// contains it.
			Presenter.CurrentRule = Presenter.CreateRule();
			UpdateAll();
		}

		private void OnSave(object sender, EventArgs e)
		{
			if (Presenter.CurrentRule != null)
			{
				// The flag is true when the current rule is not among Rules, as with one made by
				// New.
				Presenter.SaveRule(!Presenter.Rules.Contains(Presenter.CurrentRule));
				UpdateAll();
			}
		}

		private void OnDelete(object sender, EventArgs e)
		{
			if (Presenter.CurrentRule != null)
			{
				Presenter.DeleteRule();
				UpdateAll();
			}
		}

		private void OnAddFactor(object sender, EventArgs e)
		{
			if (factorNameBox.Text.Trim().Length > 0)
			{
				// After UpdateAll reloads the factors, the returned factor is selected if it is
				// among the reloaded items. Through Edit, that selection writes its Id into the
				// current rule, if a rule is selected.
				var factor = Presenter.CreateDefaultFactor(factorNameBox.Text.Trim());
				UpdateAll();
				factorBox.SelectedItem = factor;
				factorNameBox.Text = "";
			}
		}
	}
}
