/*
 * Lists one page of the presenter's users and edits the selected one; the presenter holds the user
 * set, paging, sorting and the current user. UpdateUsers rebuilds the list and then calls
 * UpdateEditor, which copies the current user into the editor controls. The filling flag is set
 * during both so that the selection and check events the refill raises are not taken as user
 * actions. Role and group checks go to the presenter at once, while the text fields reach the user
 * only through ApplyEditor on Save. Presenter change events are moved to the UI thread and rerun
 * UpdateUsers. A lock taken by LockUser is released when the selection leaves that user or the
 * document closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.SecurityClient;
using Zennonix.Empathy.WebService.ImportExport;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The users of the selected tenant: a filtered, paged list sorted by a column click, and the
	/// editor of the selected user with its roles and groups.
	/// </summary>
	public class UserEditorView : PresentedDockContent<IUserEditorPresenter>, IUserEditorView
	{
		/// <summary>
		/// Indexed by list column number, so its order must match the four columns added below; a
		/// click on column 2 sorts by LastName.
		/// </summary>
		private static readonly UserSortBy[] columnSort = { UserSortBy.Name, UserSortBy.FirstName, UserSortBy.LastName, UserSortBy.EmailAddress };

		private readonly TextBox filterBox;
		private readonly Label pageLabel;
		private readonly ListView userList;
		private readonly TableLayoutPanel editor;
		private readonly TextBox nameBox;
		private readonly TextBox firstNameBox;
		private readonly TextBox lastNameBox;
		private readonly TextBox emailBox;
		private readonly ComboBox typeBox;
		private readonly TextBox passwordBox;
		private readonly TextBox eiNameBox;
		private readonly CheckBox lockedBox;
		private readonly Label mailStatusLabel;
		private readonly CheckedListBox rolesList;
		private readonly CheckedListBox groupsList;
		private readonly Label tenantLabel;
		private readonly Button newButton;
		private readonly Button deleteButton;
		private readonly Button importButton;
		/// <summary>
		/// Key of the user lock this view holds, formed as "User." plus the id, or null when it
		/// holds none.
		/// </summary>
		private string lockedKey;
		/// <summary>
		/// True while code refills the list or the editor; the event handlers check it so that
		/// events raised by the refill are ignored.
		/// </summary>
		private bool filling;

		[Inject]
		public IUserInteraction UserInteraction { get; set; }

		[Inject]
		public ILockManager LockManager { get; set; }

		[Inject]
		public ILoadFileDialog LoadFileDialog { get; set; }

		public UserEditorView()
		{
			Text = "Users";
			DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Document;

			filterBox = new TextBox { Name = "filterBox", Width = 160 };
			pageLabel = new Label { AutoSize = true, Margin = new Padding(6, 8, 6, 0) };
			newButton = MediaViewLayout.Button("newButton", "New", OnNew);
			deleteButton = MediaViewLayout.Button("deleteButton", "Delete", OnDelete);
			importButton = MediaViewLayout.Button("importButton", "Import...", OnImport);
			var tools = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = false };
			tools.Controls.AddRange(new Control[]
			{
				new Label { Text = "Name:", AutoSize = true, Margin = new Padding(3, 8, 0, 0) }, filterBox,
				MediaViewLayout.Button("findButton", "Find", (s, e) => { Presenter.ReloadUsers(filterBox.Text); UpdateUsers(); }),
				MediaViewLayout.Button("prevButton", "<", (s, e) => { Presenter.PrevPage(); UpdateUsers(); }), pageLabel,
				MediaViewLayout.Button("nextButton", ">", (s, e) => { Presenter.NextPage(); UpdateUsers(); }),
				newButton, MediaViewLayout.Button("saveButton", "Save", OnSave), deleteButton, importButton,
			});

			// MultiSelect off keeps at most one item selected, which the selection handler relies
			// on.
			userList = new ListView { Name = "userList", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
			userList.Columns.Add("Name", 140);
			userList.Columns.Add("First name", 110);
			userList.Columns.Add("Last name", 110);
			userList.Columns.Add("E-mail", 180);
			userList.ColumnClick += OnColumnClick;
			userList.SelectedIndexChanged += (s, e) =>
			{
				if (!filling)
				{
					// With no item selected the current user becomes null, and the editor empties
					// and is disabled.
					Presenter.CurrentUser = userList.SelectedItems.Count == 1 ? (IUser)userList.SelectedItems[0].Tag : null;
					UpdateEditor();
				}
			};

			nameBox = new TextBox { Name = "nameBox", Width = 220 };
			firstNameBox = new TextBox { Name = "firstNameBox", Width = 220 };
			lastNameBox = new TextBox { Name = "lastNameBox", Width = 220 };
			emailBox = new TextBox { Name = "emailBox", Width = 220 };
			typeBox = new ComboBox { Name = "typeBox", DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
			// Only these two types are offered. A user of another type shows no selection and
			// keeps its type on save, because ApplyEditor skips a null selection.
			typeBox.Items.AddRange(new object[] { UserType.Agent, UserType.Supervisor });
			passwordBox = new TextBox { Name = "passwordBox", Width = 160 };
			var passwordPanel = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
			passwordPanel.Controls.Add(passwordBox);
			// Runs only while the editor is enabled, which UpdateEditor allows only when a current
			// user exists.
			passwordPanel.Controls.Add(MediaViewLayout.Button("generateButton", "Generate", (s, e) => passwordBox.Text = Presenter.GenerateSecurePassword(Presenter.CurrentUser.TenantId)));
			eiNameBox = new TextBox { Name = "eiNameBox", Width = 220 };
			lockedBox = new CheckBox { Name = "lockedBox", Text = "Account locked", AutoSize = true };
			mailStatusLabel = new Label { AutoSize = true, Margin = new Padding(6, 8, 0, 0) };
			var mailPanel = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
			mailPanel.Controls.Add(MediaViewLayout.Button("resetMailButton", "Send reset mail", OnSendResetMail));
			mailPanel.Controls.Add(mailStatusLabel);
			rolesList = new CheckedListBox { Name = "rolesList", Width = 220, Height = 90, CheckOnClick = true };
			// OnItemCheck adds or removes the item at e.Index according to its new state, unless
			// the editor is being filled.
			rolesList.ItemCheck += (s, e) => OnItemCheck(e, () => Presenter.AddRole((IRole)rolesList.Items[e.Index]), () => Presenter.RemoveRole((IRole)rolesList.Items[e.Index]));
			groupsList = new CheckedListBox { Name = "groupsList", Width = 220, Height = 90, CheckOnClick = true };
			groupsList.ItemCheck += (s, e) => OnItemCheck(e, () => Presenter.AddGroup((IGroup)groupsList.Items[e.Index]), () => Presenter.RemoveGroup((IGroup)groupsList.Items[e.Index]));
			// Format shows each item's Name, while the item itself stays the role or group object
			// that the presenter calls receive.
			rolesList.Format += (s, e) => e.Value = ((IRole)e.ListItem).Name;
			groupsList.Format += (s, e) => e.Value = ((IGroup)e.ListItem).Name;
			tenantLabel = new Label { AutoSize = true, MaximumSize = new System.Drawing.Size(260, 0) };

			editor = new TableLayoutPanel { Dock = DockStyle.Right, Width = 440, ColumnCount = 2, AutoScroll = true, Padding = new Padding(6) };
			AddRow("Login name:", nameBox);
			AddRow("First name:", firstNameBox);
			AddRow("Last name:", lastNameBox);
			AddRow("E-mail:", emailBox);
			AddRow("Type:", typeBox);
			AddRow("New password:", passwordPanel);
			AddRow("EnterpriseInsight name:", eiNameBox);
			AddRow("", lockedBox);
			AddRow("Password reset:", mailPanel);
			AddRow("Roles:", rolesList);
			AddRow("Groups:", groupsList);
			AddRow("Tenant:", tenantLabel);

			// Docking is laid out from the last-added control first. The tool row takes the top
			// and the editor the right edge, and the list, added first, fills what remains.
			Controls.Add(userList);
			Controls.Add(editor);
			Controls.Add(tools);
		}

		/// <summary>
		/// Shows the current page of users and selects the current user.
		/// </summary>
		public void UpdateUsers()
		{
			// Clearing and re-adding items raises SelectedIndexChanged; filling keeps those events
			// from resetting CurrentUser.
			filling = true;
			userList.BeginUpdate();
			userList.Items.Clear();
			foreach (var user in Presenter.Users)
			{
				var item = userList.Items.Add(new ListViewItem(new[] { user.Name, user.FirstName, user.LastName, user.EmailAddress }) { Tag = user });
				// Matches by reference, so the user is selected only if the presenter's list holds
				// that same object.
				item.Selected = user == Presenter.CurrentUser;
			}
			userList.EndUpdate();
			filling = false;
			// For example, "Page 2 of 5, 93 users".
			pageLabel.Text = string.Format("Page {0} of {1}, {2} users", Presenter.CurrentPageNumber, Presenter.MaxPages, Presenter.CurrentUserCount);
			UpdateEditor();
		}

		/// <summary>
		/// Locks the current user for editing; a user another administrator edits is refused with a
		/// notice. The lock is held until another user is selected or the document closes.
		/// </summary>
		public bool LockUser()
		{
			var key = "User." + Presenter.CurrentUser.Id;
			// Asking again for the user already held returns true without another lock call.
			if (key == lockedKey)
			{
				return true;
			}
			// The old lock is released before the new one is tried, so after a refused lock this
			// view holds none.
			Unlock();
			if (!LockManager.LockAndBlame(key))
			{
				return false;
			}
			lockedKey = key;
			return true;
		}

		private void Unlock()
		{
			if (lockedKey != null)
			{
				LockManager.Unlock(lockedKey);
				lockedKey = null;
			}
		}

		protected override void OnPresenterConnected(IUserEditorPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			// All three events share one handler because each can change what the list and the
			// editor show.
			connectedPresenter.UsersChanged += OnUsersChanged;
			connectedPresenter.RolesChanged += OnUsersChanged;
			connectedPresenter.GroupsChanged += OnUsersChanged;
			// Creating, deleting and importing need admin rights; changing the type needs
			// super-user rights.
			newButton.Enabled = deleteButton.Enabled = importButton.Enabled = connectedPresenter.IsAdminUser;
			typeBox.Enabled = connectedPresenter.IsSuperUser;
			UpdateUsers();
		}

		protected override void OnClosed(EventArgs e)
		{
			// Unsubscribing stops the presenter from calling into the closed view.
			Presenter.UsersChanged -= OnUsersChanged;
			Presenter.RolesChanged -= OnUsersChanged;
			Presenter.GroupsChanged -= OnUsersChanged;
			Unlock();
			base.OnClosed(e);
		}

		/// <summary>
		/// Changes arrive from the server's notifications on another thread.
		/// </summary>
		private void OnUsersChanged(object sender, EventArgs e)
		{
			// BeginInvoke needs a window handle, so a notification that arrives before the handle
			// exists or after disposal is dropped.
			if (IsHandleCreated && !IsDisposed)
			{
				BeginInvoke((Action)UpdateUsers);
			}
		}

		private void UpdateEditor()
		{
			var user = Presenter.CurrentUser;
			// Any selection other than the locked user gives up the lock, no selection included.
			if (user == null || lockedKey != "User." + user.Id)
			{
				Unlock();
			}
			filling = true;
			editor.Enabled = user != null;
			nameBox.Text = user != null ? user.Name : "";
			firstNameBox.Text = user != null ? user.FirstName : "";
			lastNameBox.Text = user != null ? user.LastName : "";
			emailBox.Text = user != null ? user.EmailAddress : "";
			typeBox.SelectedItem = user != null ? (object)user.UserType : null;
			// The password box always starts empty, so only a newly typed password reaches
			// ApplyEditor.
			passwordBox.Text = "";
			eiNameBox.Text = user != null ? user.EiName : "";
			lockedBox.Checked = user != null && user.AccountLocked;
			mailStatusLabel.Text = "";
			rolesList.Items.Clear();
			groupsList.Items.Clear();
			if (user != null)
			{
				foreach (var role in Presenter.AllRoles)
				{
					// Compared by Id, so a role counts as assigned when any of the user's roles
					// has the same Id.
					rolesList.Items.Add(role, user.Roles.Any(r => r.Id == role.Id));
				}
				foreach (var group in Presenter.AllGroups)
				{
					groupsList.Items.Add(group, user.Groups.Any(g => g.Id == group.Id));
				}
			}
			// Read from the tenant even when no user is selected. A null or empty value shows
			// "never", and "30" shows "after 30 days".
			var expiry = Presenter.GetTenantParameterValue(UserEditorPresenter.PasswordExpirationParameter);
			tenantLabel.Text = string.Format("passwords expire {0}; routings {1}; WebRTC for agents {2}",
				string.IsNullOrEmpty(expiry) ? "never" : "after " + expiry + " days",
				Presenter.RoutingsAvailable() ? "set up" : "none",
				Presenter.HasAssignedTenantModule("WebRTC", ClientType.Agent) ? "assigned" : "not assigned");
			filling = false;
		}

		private void OnItemCheck(ItemCheckEventArgs e, Action add, Action remove)
		{
			if (!filling)
			{
				(e.NewValue == CheckState.Checked ? add : remove)();
			}
		}

		/// <summary>
		/// Only the fields that differ from the user are set, so an unchanged user stays unmodified.
		/// </summary>
		private void ApplyEditor(IUser user)
		{
			if (user.Name != nameBox.Text) user.Name = nameBox.Text;
			// Null fields compare as empty, so a null FirstName with an empty box stays null
			// instead of becoming "".
			if ((user.FirstName ?? "") != firstNameBox.Text) user.FirstName = firstNameBox.Text;
			if ((user.LastName ?? "") != lastNameBox.Text) user.LastName = lastNameBox.Text;
			if ((user.EmailAddress ?? "") != emailBox.Text) user.EmailAddress = emailBox.Text;
			if (typeBox.SelectedItem != null && user.UserType != (UserType)typeBox.SelectedItem) user.UserType = (UserType)typeBox.SelectedItem;
			// An empty box never clears the password; any text replaces it.
			if (passwordBox.Text.Length > 0) user.Password = passwordBox.Text;
			if ((user.EiName ?? "") != eiNameBox.Text) user.EiName = eiNameBox.Text;
			if (user.AccountLocked != lockedBox.Checked) user.AccountLocked = lockedBox.Checked;
		}

		private void OnNew(object sender, EventArgs e)
		{
			Presenter.CreateUser();
			UpdateUsers();
			// After the refresh, focus moves to the login name so typing starts there.
			nameBox.Focus();
		}

		/// <summary>
		/// An EnterpriseInsight name must name a user of that system; a refused save shows the
		/// presenter's message.
		/// </summary>
		private void OnSave(object sender, EventArgs e)
		{
			var user = Presenter.CurrentUser;
			if (user == null)
			{
				return;
			}
			ApplyEditor(user);
			// The lookup runs only when a name is given and the presenter supports that system.
			// The notice does not stop the save that follows.
			if (!string.IsNullOrEmpty(user.EiName) && Presenter.SupportsEnterpriseInsight && !Presenter.ExistEiUser(user.EiName))
			{
				UserInteraction.Notify("EiUserMissing", user.EiName);
			}
			Presenter.SaveUser();
			// SaveUser reports a refusal through these properties, not through a return value; the
			// list is refreshed either way.
			if (Presenter.SaveExceptionResourceKey != null)
			{
				UserInteraction.Deliver(Presenter.SaveExceptionResourceKey, null, Presenter.SaveExceptionParameter);
			}
			UpdateUsers();
		}

		private void OnDelete(object sender, EventArgs e)
		{
			var user = Presenter.CurrentUser;
			if (user != null && UserInteraction.Confirm("DeleteUser", user.Name))
			{
				Presenter.DeleteUser();
				UpdateUsers();
			}
		}

		/// <summary>
		/// A CSV file with a header row (Name, FirstName, LastName, EmailAddress, Password,
		/// UserType), separated by semicolons.
		/// </summary>
		private void OnImport(object sender, EventArgs e)
		{
			if (LoadFileDialog.ShowDialog("Import users", "CSV files (*.csv)|*.csv|All files (*.*)|*.*", "csv") != DialogResult.OK)
			{
				return;
			}
			// A failure to read, convert or import shows the failure message with the exception
			// text; a false result shows the incomplete notice instead.
			try
			{
				if (!Presenter.ImportUsers(DataTableConverter.ConvertToDataTable(File.ReadAllText(LoadFileDialog.FileName))))
				{
					UserInteraction.Notify("ImportUsersIncomplete");
				}
			}
			catch (Exception ex)
			{
				UserInteraction.Deliver("ImportUsersFailed", null, ex.Message);
			}
			// Refreshed whether the import succeeded, was incomplete or threw.
			UpdateUsers();
		}

		private void OnSendResetMail(object sender, EventArgs e)
		{
			var user = Presenter.CurrentUser;
			// Users whose Id is 0 are skipped. The status returned by the presenter is shown
			// lower-cased after "Mail ".
			if (user != null && user.Id != 0)
			{
				mailStatusLabel.Text = "Mail " + Presenter.GetEmailStatus(Presenter.SendPasswordResetEmail(user.Id)).ToString().ToLowerInvariant();
			}
		}

		/// <summary>
		/// A click on the sorted column turns the order round; another column sorts ascending.
		/// </summary>
		private void OnColumnClick(object sender, ColumnClickEventArgs e)
		{
			var sortBy = columnSort[e.Column];
			if (Presenter.SortBy == sortBy)
			{
				// On the same column, Descending becomes Ascending and any other order becomes
				// Descending. On another column, for example E-mail while sorted by Name, the
				// order is set to Ascending and then the sort to EmailAddress.
				Presenter.SortOrder = Presenter.SortOrder == SortOrder.Descending ? SortOrder.Ascending : SortOrder.Descending;
			}
			else
			{
				Presenter.SortOrder = SortOrder.Ascending;
				Presenter.SortBy = sortBy;
			}
			UpdateUsers();
		}

		private void AddRow(string caption, Control control)
		{
			editor.Controls.Add(new Label { Text = caption, AutoSize = true, Margin = new Padding(3, 7, 3, 0) });
			editor.Controls.Add(control);
		}
	}
}
