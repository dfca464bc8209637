/*
 * Edits the groups of the selected tenant held by the presenter: the left list shows
 * Presenter.Groups, and the tabs on the right edit Presenter.CurrentGroup in place. Each field
 * registers a loader that copies its value from a group and a handler that writes back through
 * Edit, so ShowGroup only has to run the loaders. The filling flag is raised whenever the view
 * itself sets controls, so the events this causes change neither the current group nor its
 * members. UpdateGroups and group notifications can come from other threads and are moved to the
 * UI thread with BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The groups of the selected tenant: a filtered list, the selected group's fields, members and
	/// parameters, and the queue sizes of all groups in a dialog.
	/// </summary>
	public class GroupEditorView : PresentedDockContent<IGroupEditorPresenter>, IGroupEditorView
	{
		/// <summary>
		/// One per edited field, added by the Add methods and the check box setup; ShowGroup runs
		/// them in the order they were added.
		/// </summary>
		private readonly List<Action<IGroup>> loaders = new List<Action<IGroup>>();
		private readonly Label tenantLabel;
		private readonly ListBox groupList;
		private readonly TableLayoutPanel fieldTable;
		private readonly TabControl editor;
		private readonly ComboBox routingBox;
		private readonly ComboBox overflowBox;
		private readonly Label insightLabel;
		private readonly CheckedListBox memberList;
		private readonly TenantParametersView parametersView;
		private IGroupParametersPresenter parametersPresenter;
		/// <summary>
		/// Raised while the view fills lists or controls; Edit, OnGroupSelected and OnMemberChecked
		/// ignore events then.
		/// </summary>
		private bool filling;

		public GroupEditorView()
		{
			Text = "Groups";

			tenantLabel = new Label { AutoSize = true, Margin = new Padding(12, 8, 0, 0) };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			buttons.Controls.AddRange(new Control[]
			{
				MediaViewLayout.Button("newButton", "New", OnNew), MediaViewLayout.Button("saveButton", "Save", OnSave),
				MediaViewLayout.Button("deleteButton", "Delete", OnDelete), MediaViewLayout.Button("queueSizesButton", "Queue sizes…", OnQueueSizes),
				tenantLabel,
			});

			var filterBox = new TextBox { Name = "filterBox", Dock = DockStyle.Top };
			// Every keystroke filters the groups again and rebuilds the list, which drops the
			// current group if it no longer matches.
			filterBox.TextChanged += (sender, e) =>
			{
				Presenter.ReloadGroups(filterBox.Text);
				FillGroupList();
			};
			groupList = new ListBox { Name = "groupList", Dock = DockStyle.Fill, IntegralHeight = false };
			groupList.SelectedIndexChanged += OnGroupSelected;

			fieldTable = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true, Padding = new Padding(6) };
			AddText("Name", "nameBox", g => g.Name, (g, v) => g.Name = v);
			AddText("Description", "descriptionBox", g => g.Description, (g, v) => g.Description = v);
			// Items are Choice objects wrapping the boxed enum values, so the loader can match
			// them with Equals against the group's type.
			AddChoice("Type", "groupTypeBox", g => g.GroupType, (g, v) => g.GroupType = (GroupType)v)
				.Items.AddRange(Enum.GetValues(typeof(GroupType)).Cast<object>().Select(t => new Choice(t, t.ToString())).ToArray());
			// Routing choices are filled later by UpdateGroups, with "(none)" standing for id 0.
			routingBox = AddChoice("Routing", "routingBox", g => g.RoutingId, (g, v) => g.RoutingId = (int)v);
			AddText("LDAP group", "ldapGroupBox", g => g.LdapGroup, (g, v) => g.LdapGroup = v);
			insightLabel = new Label { AutoSize = true };
			fieldTable.Controls.Add(insightLabel);
			fieldTable.SetColumnSpan(insightLabel, 2);
			AddText("Insight service group", "insightServiceGroupBox", g => g.InsightServiceGroup, (g, v) => g.InsightServiceGroup = v);
			AddText("Insight location", "insightLocationBox", g => g.InsightLocation, (g, v) => g.InsightLocation = v);
			AddText("Insight department", "insightDepartmentBox", g => g.InsightDepartment, (g, v) => g.InsightDepartment = v);
			AddText("External service URL", "extServiceUrlBox", g => g.ExtServiceUrl, (g, v) => g.ExtServiceUrl = v);
			AddText("External service user", "extServiceUsernameBox", g => g.ExtServiceUsername, (g, v) => g.ExtServiceUsername = v);
			AddText("External service password", "extServicePasswordBox", g => g.ExtServicePassword, (g, v) => g.ExtServicePassword = v).UseSystemPasswordChar = true;
			// Overflow choices are rebuilt on every FillGroupList from the tenant's stored groups.
			overflowBox = AddChoice("Overflow group", "overflowGroupBox", g => g.OverflowGroupId, (g, v) => g.OverflowGroupId = (int)v);
			AddNumber("Overflow count", "overflowCountBox", g => g.OverflowCount, (g, v) => g.OverflowCount = v);
			AddNumber("Overflow queue size", "overflowQueueSizeBox", g => g.OverflowQueueSize, (g, v) => g.OverflowQueueSize = v);
			var showReadyBox = new CheckBox { Name = "overflowShowReadyBox", Text = "Overflow shows ready agents", AutoSize = true };
			// This check box is not made by an Add method, so its loader and handler are
			// registered here by hand.
			loaders.Add(g => showReadyBox.Checked = g.OverflowShowReady);
			showReadyBox.CheckedChanged += (sender, e) => Edit(g => g.OverflowShowReady = showReadyBox.Checked);
			fieldTable.Controls.Add(showReadyBox);
			fieldTable.SetColumnSpan(showReadyBox, 2);

			memberList = new CheckedListBox { Name = "memberList", Dock = DockStyle.Fill, DisplayMember = "Name", CheckOnClick = true, IntegralHeight = false };
			// ItemCheck fires before the check state changes, so OnMemberChecked reads the coming
			// state from the event arguments.
			memberList.ItemCheck += OnMemberChecked;
			parametersView = new TenantParametersView { Name = "parametersView", Dock = DockStyle.Fill };

			editor = new TabControl { Name = "editorTabs", Dock = DockStyle.Fill };
			editor.TabPages.Add(CreatePage("Group", fieldTable));
			editor.TabPages.Add(CreatePage("Members", memberList));
			editor.TabPages.Add(CreatePage("Parameters", parametersView));

			var listPanel = new Panel { Dock = DockStyle.Left, Width = 240 };
			listPanel.Controls.Add(groupList);
			listPanel.Controls.Add(filterBox);
			// Docked controls are laid out in reverse order of adding: the buttons take the top,
			// the list panel the left, the splitter sits beside it and the tab control fills what
			// remains.
			Controls.Add(editor);
			Controls.Add(new Splitter { Dock = DockStyle.Left });
			Controls.Add(listPanel);
			Controls.Add(buttons);
		}

		/// <summary>
		/// Shows the groups, routings and users again, e.g. after the tenant changed; may be called
		/// from any thread.
		/// </summary>
		public void UpdateGroups()
		{
			if (InvokeRequired)
			{
				BeginInvoke((Action)UpdateGroups);
				return;
			}
			tenantLabel.Text = "Tenant: " + Presenter.TenantRepository.SelectedTenant.Name;
			SetChoices(routingBox, Presenter.Routings.Select(r => new Choice(r.Id, r.Name)));
			// Raised around the refill of users so any ItemCheck it causes is not taken as a
			// membership change.
			filling = true;
			memberList.Items.Clear();
			memberList.Items.AddRange(Presenter.AllUsers.ToArray());
			filling = false;
			// FillGroupList ends in ShowGroup, which checks the new user rows for the current
			// group.
			FillGroupList();
		}

		/// <summary>
		/// The presenter of the Parameters part, which shows the current group's parameters.
		/// </summary>
		[Inject]
		public IGroupParametersPresenter ParametersPresenter
		{
			get { return parametersPresenter; }
			set
			{
				parametersPresenter = value;
				// The parameters tab gets the injected presenter here; ShowGroup later hands it
				// the tenant and group.
				parametersView.Presenter = value;
			}
		}

		protected override void OnPresenterConnected(IGroupEditorPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			// Removed again in OnPresenterDisconnected, so a disconnected presenter stops calling
			// this view.
			connectedPresenter.GroupsChanged += OnGroupsChanged;
			UpdateGroups();
		}

		protected override void OnPresenterDisconnected(IGroupEditorPresenter connectedPresenter)
		{
			connectedPresenter.GroupsChanged -= OnGroupsChanged;
			base.OnPresenterDisconnected(connectedPresenter);
		}

		protected override void OnClosed(EventArgs e)
		{
			if (parametersPresenter != null)
			{
				Kernel.Release(parametersPresenter);
			}
			base.OnClosed(e);
		}

		private void OnGroupsChanged(object sender, NotificationEventArgs e)
		{
			// Without a window there is nothing to invoke on, so the notification is dropped;
			// OnPresenterConnected fills the list through UpdateGroups anyway.
			if (IsHandleCreated)
			{
				BeginInvoke((Action)FillGroupList);
			}
		}

		private void FillGroupList()
		{
			// The current group is forgotten when the filter or a delete removed it from
			// Presenter.Groups, so the editor only edits a listed group.
			if (Presenter.CurrentGroup != null && !Presenter.Groups.Contains(Presenter.CurrentGroup))
			{
				Presenter.CurrentGroup = null;
			}
			filling = true;
			groupList.Items.Clear();
			groupList.Items.AddRange(Presenter.Groups.ToArray());
			// Selecting under filling keeps OnGroupSelected from setting CurrentGroup again.
			groupList.SelectedItem = Presenter.CurrentGroup;
			filling = false;
			// Only stored groups of the tenant can take the overflow.
			SetChoices(overflowBox, Presenter.GroupRepository.FindByTenantId(Presenter.TenantRepository.SelectedTenantId).Select(g => new Choice(g.Id, g.Name)));
			ShowGroup();
		}

		private void OnGroupSelected(object sender, EventArgs e)
		{
			if (!filling)
			{
				Presenter.CurrentGroup = (IGroup)groupList.SelectedItem;
				ShowGroup();
			}
		}

		private void ShowGroup()
		{
			var group = Presenter.CurrentGroup;
			filling = true;
			// With no group the whole tab control is disabled and the loaders do not run, so the
			// fields keep their last values but cannot be edited.
			editor.Enabled = group != null;
			if (group != null)
			{
				loaders.ForEach(load => load(group));
			}
			for (int i = 0; i < memberList.Items.Count; i++)
			{
				// A user row is checked when the group's Users holds that user's Id; with no group
				// every row is unchecked.
				memberList.SetItemChecked(i, group != null && group.Users.Contains(((IUser)memberList.Items[i]).Id));
			}
			filling = false;

			insightLabel.Text = string.Format("EnterpriseInsight {0}: {1}", Presenter.GetTenantParameter("InsightUrl"),
				Presenter.SupportsEnterpriseInsight ? "members are synchronised on save" : "not available");
			// The parameters part is injected after the editor's presenter.
			if (parametersPresenter != null)
			{
				// Tenant and group are handed over before UpdateParameters so the tab shows this
				// group's parameters.
				parametersPresenter.Tenant = Presenter.TenantRepository.SelectedTenant;
				parametersPresenter.CurrentGroup = group;
				parametersPresenter.UpdateParameters();
			}
		}

		private void OnMemberChecked(object sender, ItemCheckEventArgs e)
		{
			if (filling)
			{
				return;
			}
			var user = (IUser)memberList.Items[e.Index];
			if (e.NewValue == CheckState.Checked)
			{
				Presenter.AddUser(user);
			}
			else
			{
				Presenter.RemoveUser(user);
			}
		}

		private void OnNew(object sender, EventArgs e)
		{
			// FillGroupList keeps the new group as current only if Presenter.Groups contains it.
			Presenter.CurrentGroup = Presenter.CreateGroup();
			FillGroupList();
		}

		private void OnSave(object sender, EventArgs e)
		{
			if (Presenter.CurrentGroup == null)
			{
				return;
			}
			// The EnterpriseInsight fields decide whether the members need synchronising.
			var configurationChanged = Presenter.GroupConfigurationChanged;
			Presenter.SaveGroup();
			if (configurationChanged)
			{
				Presenter.SynchronizeUsers();
			}
			FillGroupList();
		}

		private void OnDelete(object sender, EventArgs e)
		{
			if (Presenter.CurrentGroup != null)
			{
				Presenter.DeleteGroup();
				FillGroupList();
			}
		}

		private void OnQueueSizes(object sender, EventArgs e)
		{
			// The kernel hands out the view interface; the cast to the concrete form gives access
			// to ShowDialog and the Presenter to release.
			var dialog = (QueueSizeEditorView)Kernel.Get<IQueueSizeEditorView>();
			dialog.ShowDialog(this);
			// After the modal dialog closes, its presenter and then the dialog go back to the
			// kernel.
			Kernel.Release(dialog.Presenter);
			Kernel.Release(dialog);
		}

		private void Edit(Action<IGroup> change)
		{
			// Changes are dropped while filling and when no group is current, so control updates
			// made by the view never write into a group.
			if (!filling && Presenter.CurrentGroup != null)
			{
				change(Presenter.CurrentGroup);
			}
		}

		private void AddField(string caption, Control control)
		{
			fieldTable.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
			fieldTable.Controls.Add(control);
		}

		private TextBox AddText(string caption, string name, Func<IGroup, string> get, Action<IGroup, string> set)
		{
			var box = new TextBox { Name = name, Width = 320 };
			loaders.Add(g => box.Text = get(g) ?? "");
			box.TextChanged += (sender, e) => Edit(g => set(g, box.Text));
			AddField(caption, box);
			return box;
		}

		private void AddNumber(string caption, string name, Func<IGroup, int> get, Action<IGroup, int> set)
		{
			// The full int range keeps NumericUpDown from rejecting stored values on load; Value
			// is decimal, hence the cast back to int.
			var box = new NumericUpDown { Name = name, Width = 100, Minimum = int.MinValue, Maximum = int.MaxValue };
			loaders.Add(g => box.Value = get(g));
			box.ValueChanged += (sender, e) => Edit(g => set(g, (int)box.Value));
			AddField(caption, box);
		}

		private ComboBox AddChoice(string caption, string name, Func<IGroup, object> get, Action<IGroup, object> set)
		{
			var box = new ComboBox { Name = name, Width = 320, DropDownStyle = ComboBoxStyle.DropDownList };
			// Example: a group with RoutingId 0 selects "(none)"; an id with no matching choice
			// makes FirstOrDefault return null, which leaves no item selected.
			loaders.Add(g => box.SelectedItem = box.Items.Cast<Choice>().FirstOrDefault(c => c.Value.Equals(get(g))));
			// The cast is reached only outside filling with a group current, so the null selection
			// from clearing or an unmatched load never gets to it.
			box.SelectedIndexChanged += (sender, e) => Edit(g => set(g, ((Choice)box.SelectedItem).Value));
			AddField(caption, box);
			return box;
		}

		// Id choices start with "(none)" = 0.
		private void SetChoices(ComboBox box, IEnumerable<Choice> choices)
		{
			// Clearing the items changes the selection and raises SelectedIndexChanged; the flag
			// keeps that from writing into the current group.
			filling = true;
			box.Items.Clear();
			box.Items.Add(new Choice(0, "(none)"));
			box.Items.AddRange(choices.ToArray());
			filling = false;
		}

		private static TabPage CreatePage(string text, Control content)
		{
			var page = new TabPage(text);
			page.Controls.Add(content);
			return page;
		}

		/// <summary>
		/// Pairs a stored value with display text; the combo box shows ToString, and the loaders
		/// compare Value.
		/// </summary>
		private class Choice
		{
			public readonly object Value;
			private readonly string text;

			public Choice(object value, string text)
			{
				Value = value;
				this.text = text;
			}

			public override string ToString()
			{
				return text;
			}
		}
	}
}
