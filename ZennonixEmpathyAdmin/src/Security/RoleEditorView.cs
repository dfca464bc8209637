/*
 * Edits the roles of the tenant: a name filter and buttons along the top, the role list on the
 * left, and an editor for the current role on the right. The presenter holds the role list and
 * CurrentRole. The view pushes each list selection into CurrentRole and redraws the editor and
 * targets from the presenter after every action. The filling flag mutes the list's selection event
 * while UpdateRoles rebuilds the list, so a rebuild does not overwrite CurrentRole. RolesChanged
 * from the presenter is subscribed on connect and removed on close, and its handler moves the
 * redraw onto the view's thread.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The roles of the selected tenant, filtered by name, and the editor of the selected role with
	/// the system targets it grants.
	/// </summary>
	public class RoleEditorView : PresentedDockContent<IRoleEditorPresenter>, IRoleEditorView
	{
		private readonly TextBox filterBox;
		private readonly ListBox roleList;
		private readonly TableLayoutPanel editor;
		private readonly TextBox nameBox;
		private readonly TextBox descriptionBox;
		private readonly TextBox ldapBox;
		private readonly ListBox targetList;
		private readonly ComboBox targetBox;
		/// <summary>
		/// Set only while UpdateRoles refills the list. It tells the selection handler to leave
		/// CurrentRole alone.
		/// </summary>
		private bool filling;

		[Inject]
		public IUserInteraction UserInteraction { get; set; }

		public RoleEditorView()
		{
			Text = "Roles";
			// The view can be docked only in the document area.
			DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Document;

			filterBox = new TextBox { Name = "filterBox", Width = 160 };
			var tools = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = false };
			// Find reloads the roles through the name filter and New creates a role. Both then
			// redraw from the presenter.
			tools.Controls.AddRange(new Control[]
			{
				new Label { Text = "Name:", AutoSize = true, Margin = new Padding(3, 8, 0, 0) }, filterBox,
				MediaViewLayout.Button("findButton", "Find", (s, e) => { Presenter.ReloadRoles(filterBox.Text); UpdateRoles(); }),
				MediaViewLayout.Button("newButton", "New", (s, e) => { Presenter.CreateRole(); UpdateRoles(); }),
				MediaViewLayout.Button("saveButton", "Save", OnSave),
				MediaViewLayout.Button("deleteButton", "Delete", OnDelete),
			});

			roleList = new ListBox { Name = "roleList", Dock = DockStyle.Fill, IntegralHeight = false };
			// The list holds role objects and shows only their names.
			roleList.Format += (s, e) => e.Value = ((IRole)e.ListItem).Name;
			roleList.SelectedIndexChanged += (s, e) =>
			{
				if (!filling)
				{
					Presenter.CurrentRole = (IRole)roleList.SelectedItem;
					UpdateEditor();
				}
			};

			nameBox = new TextBox { Name = "nameBox", Width = 220 };
			descriptionBox = new TextBox { Name = "descriptionBox", Width = 220 };
			ldapBox = new TextBox { Name = "ldapBox", Width = 220 };
			targetList = new ListBox { Name = "targetList", Width = 220, Height = 200, IntegralHeight = false };
			targetBox = new ComboBox { Name = "targetBox", DropDownStyle = ComboBoxStyle.DropDownList, Width = 220, DisplayMember = "Name" };
			var targetButtons = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
			targetButtons.Controls.Add(MediaViewLayout.Button("addTargetButton", "Add", OnAddTarget));
			targetButtons.Controls.Add(MediaViewLayout.Button("removeTargetButton", "Remove", OnRemoveTarget));

			// Each AddRow call fills both columns of the editor: a caption label, then its
			// control.
			editor = new TableLayoutPanel { Dock = DockStyle.Right, Width = 440, ColumnCount = 2, AutoScroll = true, Padding = new Padding(6) };
			AddRow("Name:", nameBox);
			AddRow("Description:", descriptionBox);
			AddRow("LDAP group:", ldapBox);
			AddRow("Targets:", targetList);
			AddRow("Target:", targetBox);
			AddRow("", targetButtons);

			// The list is added first so that it fills the space left beside the editor and below
			// the tools.
			Controls.Add(roleList);
			Controls.Add(editor);
			Controls.Add(tools);
		}

		/// <summary>
		/// Shows the roles and selects the current one.
		/// </summary>
		public void UpdateRoles()
		{
			filling = true;
			roleList.BeginUpdate();
			roleList.Items.Clear();
			foreach (var role in Presenter.Roles)
			{
				roleList.Items.Add(role);
			}
			// The list selection follows the presenter's current role, not the other way round.
			roleList.SelectedItem = Presenter.CurrentRole;
			roleList.EndUpdate();
			filling = false;
			// UpdateEditor is called here because the muted selection event did not run it.
			UpdateEditor();
		}

		protected override void OnPresenterConnected(IRoleEditorPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			connectedPresenter.RolesChanged += OnRolesChanged;
			UpdateRoles();
		}

		protected override void OnClosed(EventArgs e)
		{
			// Unsubscribing before closing stops the presenter's notifications from reaching the
			// closed view.
			Presenter.RolesChanged -= OnRolesChanged;
			base.OnClosed(e);
		}

		/// <summary>
		/// Changes arrive from the server's notifications on another thread.
		/// </summary>
		private void OnRolesChanged(object sender, EventArgs e)
		{
			// BeginInvoke needs a window handle, so notifications arriving before the handle
			// exists or after disposal are dropped.
			if (IsHandleCreated && !IsDisposed)
			{
				BeginInvoke((Action)UpdateRoles);
			}
		}

		private void UpdateEditor()
		{
			var role = Presenter.CurrentRole;
			// With no current role the whole editor is disabled and its boxes are emptied.
			editor.Enabled = role != null;
			nameBox.Text = role != null ? role.Name : "";
			descriptionBox.Text = role != null ? role.Description : "";
			ldapBox.Text = role != null ? role.LdapGroup : "";
			UpdateTargets();
		}

		/// <summary>
		/// The targets of the current role, and the available ones with the default selected.
		/// </summary>
		private void UpdateTargets()
		{
			var role = Presenter.CurrentRole;
			targetList.Items.Clear();
			targetBox.Items.Clear();
			if (role == null)
			{
				return;
			}
			// Targets are sorted by their text with ordinal comparison, so the order does not
			// depend on the presenter and capitals sort before lower case.
			foreach (var target in role.Targets.OrderBy(t => t.ToString(), StringComparer.Ordinal))
			{
				targetList.Items.Add(target);
			}
			var defaultItem = Presenter.DefaultItem;
			foreach (var item in Presenter.AvailableItems)
			{
				var index = targetBox.Items.Add(item);
				// The available item whose Target equals the default's is selected. When none
				// matches, the combo box stays without a selection.
				if (defaultItem != null && item.Target == defaultItem.Target)
				{
					targetBox.SelectedIndex = index;
				}
			}
		}

		private void OnAddTarget(object sender, EventArgs e)
		{
			var item = (SystemTargetItem)targetBox.SelectedItem;
			// Add does nothing while no target is chosen in the combo box.
			if (item != null)
			{
				Presenter.AddTarget(item.Target);
				UpdateTargets();
			}
		}

		private void OnRemoveTarget(object sender, EventArgs e)
		{
			if (targetList.SelectedItem != null)
			{
				Presenter.RemoveTarget((SystemTarget)targetList.SelectedItem);
				UpdateTargets();
			}
		}

		/// <summary>
		/// Only the fields that differ from the role are set; a refused save shows the presenter's
		/// message.
		/// </summary>
		private void OnSave(object sender, EventArgs e)
		{
			var role = Presenter.CurrentRole;
			if (role == null)
			{
				return;
			}
			// A null property counts as empty here. A null description with an empty box is
			// therefore left alone, while typing "x" assigns it.
			if ((role.Name ?? "") != nameBox.Text) role.Name = nameBox.Text;
			if ((role.Description ?? "") != descriptionBox.Text) role.Description = descriptionBox.Text;
			if ((role.LdapGroup ?? "") != ldapBox.Text) role.LdapGroup = ldapBox.Text;
			Presenter.SaveRole();
			// A non-null resource key marks a refused save. Its message is shown, and the list is
			// redrawn either way.
			if (Presenter.SaveExceptionResourceKey != null)
			{
				UserInteraction.Deliver(Presenter.SaveExceptionResourceKey, null, Presenter.SaveExceptionParameter);
			}
			UpdateRoles();
		}

		private void OnDelete(object sender, EventArgs e)
		{
			var role = Presenter.CurrentRole;
			// Deletion goes ahead only after the user confirms "DeleteRole" for this role's name.
			if (role != null && UserInteraction.Confirm("DeleteRole", role.Name))
			{
				Presenter.DeleteRole();
				UpdateRoles();
			}
		}

		private void AddRow(string caption, Control control)
		{
			editor.Controls.Add(new Label { Text = caption, AutoSize = true, Margin = new Padding(3, 7, 3, 0) });
			editor.Controls.Add(control);
		}
	}
}
