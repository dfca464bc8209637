/*
 * Lists and edits the invitations of the selected tenant through the presenter. ShowList reloads
 * them with the filter text, rebuilds the list, reselects the current one by Id and then lets
 * ShowCurrent copy it into the editor. Editor values reach the invitation only in OnSave, which
 * refuses the save when the presenter reports a conflict. The showing flag is raised while the
 * view fills the list or editor, so the selection and target-type handlers ignore the events this
 * causes. Tenant changes and user notifications can arrive from other threads and go through
 * EditorLayout.Marshal first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The invitations of the selected tenant: a sortable, filterable list, the editor of the
	/// current invitation (period, agent or group, e-mail) and sending the invitation mail. A save
	/// that overlaps another invitation of the same target is refused.
	/// </summary>
	public class InvitationEditorView : PresentedDockContent<IInvitationEditorPresenter>, IInvitationEditorView
	{
		/// <summary>
		/// The thread that built the view; EditorLayout.Marshal compares the calling thread against
		/// it.
		/// </summary>
		private readonly System.Threading.Thread viewThread = System.Threading.Thread.CurrentThread;
		/// <summary>
		/// Used by both pickers and by the start and end columns, so list and editor show times
		/// alike, to the minute.
		/// </summary>
		private const string TimeFormat = "yyyy-MM-dd HH:mm";

		private readonly Label tenantLabel;
		private readonly ToolStripTextBox filterBox;
		private readonly ListView invitationList;
		private readonly TextBox descriptionBox;
		private readonly DateTimePicker startPicker;
		private readonly DateTimePicker endPicker;
		private readonly ComboBox targetTypeBox;
		private readonly ComboBox targetBox;
		private readonly ComboBox agentGroupBox;
		private readonly TextBox emailBox;
		private readonly CheckBox enabledBox;
		private readonly Label codeLabel;
		private readonly Label statusLabel;
		private bool showing;

		[Ninject.Core.Inject]
		public IUserInteraction UserInteraction { get; set; }

		public InvitationEditorView()
		{
			Text = "Invitations";

			filterBox = new ToolStripTextBox { Name = "filterBox", AutoSize = false, Width = 160 };
			// Each keystroke reloads with the new filter; ShowList keeps the old list if the
			// reload throws an ArgumentException.
			filterBox.TextChanged += (s, e) => ShowList();
			var toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
			toolStrip.Items.Add(EditorLayout.Button("New", "newButton", OnNew));
			toolStrip.Items.Add(EditorLayout.Button("Save", "saveButton", OnSave));
			toolStrip.Items.Add(EditorLayout.Button("Delete", "deleteButton", OnDelete));
			toolStrip.Items.Add(EditorLayout.Button("Send invitation mail", "sendButton", OnSend));
			toolStrip.Items.Add(new ToolStripSeparator());
			toolStrip.Items.Add(new ToolStripLabel("Filter:"));
			toolStrip.Items.Add(filterBox);

			tenantLabel = new Label { Dock = DockStyle.Top, Height = 22, Padding = new Padding(4, 4, 0, 0) };
			invitationList = new ListView { Name = "invitationList", Dock = DockStyle.Top, Height = 200, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
			invitationList.Columns.Add("Start", 130);
			invitationList.Columns.Add("End", 130);
			invitationList.Columns.Add("Description", 220);
			invitationList.Columns.Add("Target", 180);
			invitationList.ColumnClick += (s, e) => SortBy(e.Column);
			invitationList.SelectedIndexChanged += (s, e) =>
			{
				// An empty selection is ignored, so the current invitation stays when the list is
				// cleared or deselected.
				if (!showing && invitationList.SelectedItems.Count > 0)
				{
					Presenter.CurrentInvitation = (Invitation)invitationList.SelectedItems[0].Tag;
					ShowCurrent();
				}
			};

			descriptionBox = new TextBox { Name = "descriptionBox" };
			startPicker = new DateTimePicker { Name = "startPicker", Format = DateTimePickerFormat.Custom, CustomFormat = TimeFormat };
			endPicker = new DateTimePicker { Name = "endPicker", Format = DateTimePickerFormat.Custom, CustomFormat = TimeFormat };
			targetTypeBox = new ComboBox { Name = "targetTypeBox", DropDownStyle = ComboBoxStyle.DropDownList };
			targetTypeBox.Items.AddRange(new object[] { TargetType.Agent, TargetType.Group });
			targetTypeBox.SelectedIndexChanged += (s, e) =>
			{
				if (!showing)
				{
					// A user choosing Agent or Group is offered that kind's targets with none
					// selected.
					ShowTargets((TargetType)targetTypeBox.SelectedItem, null);
				}
			};
			// Items are KeyValuePair entries of hash and display name; DisplayMember shows the
			// name, and OnSave stores the Key.
			targetBox = new ComboBox { Name = "targetBox", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Value", ValueMember = "Key" };
			agentGroupBox = new ComboBox { Name = "agentGroupBox", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Value", ValueMember = "Key" };
			emailBox = new TextBox { Name = "emailBox" };
			enabledBox = new CheckBox { Name = "enabledBox", Text = "Enabled" };
			codeLabel = new Label { AutoSize = true };
			statusLabel = new Label { Name = "statusLabel", AutoSize = true };
			var editor = EditorLayout.Editor(
				"Description:", descriptionBox,
				"Start:", startPicker,
				"End:", endPicker,
				"Invite to:", targetTypeBox,
				"Agent or group:", targetBox,
				"Agent group:", agentGroupBox,
				"E-mail:", emailBox,
				"", enabledBox,
				"Invitation:", codeLabel,
				"", statusLabel);

			// Docking goes in reverse order of adding: tool strip on top, then tenant label, list
			// and splitter, with the editor filling the rest.
			Controls.Add(editor);
			Controls.Add(new Splitter { Dock = DockStyle.Top });
			Controls.Add(invitationList);
			Controls.Add(tenantLabel);
			Controls.Add(toolStrip);
		}

		/// <summary>
		/// Reloads the list (after a tenant change too) and shows the current invitation.
		/// </summary>
		public void UpdateAll()
		{
			if (EditorLayout.Marshal(this, viewThread, UpdateAll))
			{
				return;
			}
			var tenant = Presenter.TenantRepository.SelectedTenant;
			tenantLabel.Text = tenant != null ? "Tenant: " + tenant.Name : "";
			// A separate agent group applies to tenants with the multi-chat module only.
			agentGroupBox.Enabled = Presenter.TenantHasMultiChatModule();
			ShowList();
		}

		protected override void OnPresenterConnected(IInvitationEditorPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			UpdateAll();
			// Subscribed after the first fill; OnClosed removes the handler again through
			// Presenter.
			connectedPresenter.UserRepository.UsersChanged += OnUsersChanged;
		}

		protected override void OnClosed(EventArgs e)
		{
			Presenter.UserRepository.UsersChanged -= OnUsersChanged;
			base.OnClosed(e);
		}

		/// <summary>
		/// Agents come and go on the server: the names in the list and the agents offered follow.
		/// </summary>
		private void OnUsersChanged(object sender, Services.NotificationEventArgs e)
		{
			// Marshal returns false only on the view's own thread with the view alive; ShowList
			// then runs here directly, otherwise it was queued or dropped.
			if (!EditorLayout.Marshal(this, viewThread, ShowList))
			{
				ShowList();
			}
		}

		private void SortBy(int column)
		{
			// Clicking the same column flips the order and another column starts ascending;
			// example: Start, Start, End gives ascending, descending, ascending when Start was not
			// the sort column before.
			Presenter.IsASC = column == Presenter.CurrentSortColum ? !Presenter.IsASC : true;
			Presenter.CurrentSortColum = column;
			ShowList();
		}

		private void ShowList()
		{
			try
			{
				Presenter.ReloadInvitations(filterBox.Text);
			}
			catch (ArgumentException)
			{
				// A filter typed halfway is not yet a valid pattern; the list stays as it was.
				return;
			}
			// Agent and group hashes share one lookup; GroupBy keeps the first name per hash, the
			// agent's since agents come first, so a hash used twice cannot make ToDictionary
			// throw.
			var targets = Targets(TargetType.Agent).Concat(Targets(TargetType.Group)).GroupBy(t => t.Key).ToDictionary(g => g.Key, g => g.First().Value);
			showing = true;
			invitationList.BeginUpdate();
			invitationList.Items.Clear();
			foreach (var invitation in Presenter.Invitations)
			{
				string target;
				// A null target looks up "" and an unknown hash leaves target null, so the Target
				// column names only agents and groups still offered by the presenter.
				targets.TryGetValue(invitation.Target ?? "", out target);
				var item = invitationList.Items.Add(new ListViewItem(new[] { invitation.DateStart.ToString(TimeFormat), invitation.DateEnd.ToString(TimeFormat), invitation.Description, target }) { Tag = invitation });
				// Reselection happens under showing, so the list's handler does not set
				// CurrentInvitation again.
				item.Selected = Presenter.CurrentInvitation != null && Presenter.CurrentInvitation.Id == invitation.Id;
			}
			invitationList.EndUpdate();
			showing = false;
			ShowCurrent();
		}

		private IEnumerable<KeyValuePair<string, string>> Targets(TargetType type)
		{
			return type == TargetType.Agent
				? Presenter.AllUsers.Select(u => new KeyValuePair<string, string>(u.Hash, u.LastName + ", " + u.FirstName))
				: Presenter.AllGroups.Select(g => new KeyValuePair<string, string>(g.Hash, g.Name));
		}

		private void ShowTargets(TargetType type, string selectedHash)
		{
			targetBox.Items.Clear();
			foreach (var target in Targets(type))
			{
				targetBox.Items.Add(target);
			}
			// When nothing matches, FirstOrDefault yields a default pair with a null key.
			targetBox.SelectedItem = targetBox.Items.Cast<KeyValuePair<string, string>>().FirstOrDefault(t => t.Key == selectedHash);
		}

		private void ShowCurrent()
		{
			var invitation = Presenter.CurrentInvitation;
			showing = true;
			descriptionBox.Text = invitation != null ? invitation.Description : "";
			// Without an invitation the pickers keep their last values.
			if (invitation != null)
			{
				startPicker.Value = invitation.DateStart;
				endPicker.Value = invitation.DateEnd;
			}
			// With no invitation, Agent is preselected and its targets are offered.
			targetTypeBox.SelectedItem = invitation != null ? invitation.TargetType : TargetType.Agent;
			ShowTargets((TargetType)targetTypeBox.SelectedItem, invitation != null ? invitation.Target : null);
			agentGroupBox.Items.Clear();
			// "(none)" has the key "", the same value OnSave stores when no agent group is chosen;
			// an invitation whose AgentGroup is null is looked up as "" and so selects "(none)".
			agentGroupBox.Items.Add(new KeyValuePair<string, string>("", "(none)"));
			foreach (var group in Targets(TargetType.Group))
			{
				agentGroupBox.Items.Add(group);
			}
			agentGroupBox.SelectedItem = agentGroupBox.Items.Cast<KeyValuePair<string, string>>().FirstOrDefault(g => invitation != null && g.Key == (invitation.AgentGroup ?? ""));
			emailBox.Text = invitation != null ? invitation.Email : "";
			enabledBox.Checked = invitation != null && invitation.Enabled;
			codeLabel.Text = invitation != null ? invitation.Hash + " at " + Presenter.BackendAddress : "";
			// Invitations can outlive the agent or group they were made for.
			var targetKnown = invitation == null || (invitation.TargetType == TargetType.Agent ? Presenter.AgentExists(invitation.Target) : Presenter.GroupExists(invitation.Target));
			statusLabel.Text = targetKnown ? "" : "The agent or group of this invitation no longer exists.";
			showing = false;
		}

		private void OnNew(object sender, EventArgs e)
		{
			Presenter.CurrentInvitation = Presenter.CreateInvitation();
			showing = true;
			invitationList.SelectedItems.Clear();
			showing = false;
			ShowCurrent();
		}

		private void OnSave(object sender, EventArgs e)
		{
			var invitation = Presenter.CurrentInvitation;
			if (invitation == null)
			{
				return;
			}
			invitation.Description = descriptionBox.Text;
			// Date and time fields both get the full picker value.
			invitation.DateStart = invitation.TimeStart = startPicker.Value;
			invitation.DateEnd = invitation.TimeEnd = endPicker.Value;
			invitation.TargetType = (TargetType)targetTypeBox.SelectedItem;
			invitation.Target = targetBox.SelectedItem != null ? ((KeyValuePair<string, string>)targetBox.SelectedItem).Key : "";
			invitation.AgentGroup = agentGroupBox.SelectedItem != null ? ((KeyValuePair<string, string>)agentGroupBox.SelectedItem).Key : "";
			invitation.Email = emailBox.Text;
			invitation.Enabled = enabledBox.Checked;
			// The check runs after the editor values are copied, so on a conflict the invitation
			// object keeps them but nothing is saved.
			if (Presenter.HasInvitationConflict(invitation))
			{
				UserInteraction.Notify("InvitationConflict", invitation.DateStart, invitation.DateEnd);
				return;
			}
			// The second argument is true for an invitation with Id 0, which Delete and Send also
			// treat as never saved.
			Presenter.SaveInvitation(invitation, invitation.Id == 0);
			ShowList();
		}

		private void OnDelete(object sender, EventArgs e)
		{
			if (Presenter.CurrentInvitation == null || Presenter.CurrentInvitation.Id == 0)
			{
				return;
			}
			Presenter.DeleteInvitation();
			Presenter.CurrentInvitation = null;
			ShowList();
		}

		private void OnSend(object sender, EventArgs e)
		{
			var invitation = Presenter.CurrentInvitation;
			// Sending needs a saved invitation and a typed address; the address comes from the
			// box, not from the invitation's Email.
			if (invitation == null || invitation.Id == 0 || emailBox.Text.Length == 0)
			{
				return;
			}
			var address = emailBox.Text;
			// GetEmailStatus turns the send result into the text shown in the status label.
			var result = Presenter.GetEmailStatus(Presenter.SendInvitationEmail(invitation, address));
			if (Presenter.DeleteEmailAfterSend())
			{
				// The listed dates are local; the presenter takes the time of day from the time fields.
				invitation.Email = "";
				invitation.TimeStart = invitation.DateStart;
				invitation.TimeEnd = invitation.DateEnd;
				// Saved as an existing invitation, then listed again.
				Presenter.SaveInvitation(invitation, false);
				ShowList();
			}
			// Set after ShowList, whose ShowCurrent would otherwise overwrite the status label.
			statusLabel.Text = "Invitation mail to " + address + ": " + result;
		}
	}
}
