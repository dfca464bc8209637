/*
 * A docked WinForms editor that shows the selected tenant's agendas in a list next to an editor
 * panel, with New, Save, Delete and Add item commands on a tool strip. State such as the current
 * agenda, the tenant's agendas, the groups and the linked group ids lives in the presenter.
 * ShowCurrent copies that state into the controls, and OnSave writes the controls back before it
 * saves, updates the group links and reloads. The showing flag stops the list's selection handler
 * from reacting while the view changes the list itself. RefreshView and UpdateGroups pass
 * themselves to EditorLayout.Marshal with the creating thread and return early when it reports
 * true.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The agendas of the selected tenant: a list, the editor of the current agenda (one item a
	/// line) and the groups it is linked to.
	/// </summary>
	public class AgendaEditorView : PresentedDockContent<IAgendaEditorPresenter>, IAgendaEditorView
	{
		/// <summary>
		/// Captured in the constructor, so this is the thread that created the controls; it is the
		/// thread EditorLayout.Marshal is given.
		/// </summary>
		private readonly System.Threading.Thread viewThread = System.Threading.Thread.CurrentThread;
		private readonly Label tenantLabel;
		private readonly ListBox agendaList;
		private readonly TextBox nameBox;
		private readonly TextBox titleBox;
		private readonly TextBox itemsBox;
		private readonly CheckedListBox groupList;
		private readonly Label linkedLabel;
		/// <summary>
		/// True only while the view itself sets the list's data source or selection, so that
		/// SelectedIndexChanged does not overwrite the presenter's current agenda.
		/// </summary>
		private bool showing;

		public AgendaEditorView()
		{
			Text = "Agendas";

			var toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
			toolStrip.Items.Add(EditorLayout.Button("New", "newButton", OnNew));
			toolStrip.Items.Add(EditorLayout.Button("Save", "saveButton", OnSave));
			toolStrip.Items.Add(EditorLayout.Button("Delete", "deleteButton", OnDelete));
			// Add item only appends the presenter's NewAgendaItemText to the text box, on a new
			// line when the box has text; nothing is stored until Save.
			toolStrip.Items.Add(EditorLayout.Button("Add item", "addItemButton", (s, e) => itemsBox.AppendText((itemsBox.TextLength > 0 ? Environment.NewLine : "") + Presenter.NewAgendaItemText)));
			tenantLabel = new Label { Dock = DockStyle.Top, Height = 22, Padding = new Padding(4, 4, 0, 0) };

			agendaList = new ListBox { Name = "agendaList", Dock = DockStyle.Left, Width = 220, DisplayMember = "Name", IntegralHeight = false };
			agendaList.SelectedIndexChanged += (s, e) =>
			{
				if (!showing && agendaList.SelectedItem != null)
				{
					Presenter.CurrentAgenda = (Agenda)agendaList.SelectedItem;
					ShowCurrent();
				}
			};

			nameBox = new TextBox { Name = "nameBox" };
			titleBox = new TextBox { Name = "titleBox" };
			itemsBox = new TextBox { Name = "itemsBox", Multiline = true, ScrollBars = ScrollBars.Vertical, Height = 120, AcceptsReturn = true };
			groupList = new CheckedListBox { Name = "groupList", CheckOnClick = true, DisplayMember = "Name", Height = 120, IntegralHeight = false };
			linkedLabel = new Label { AutoSize = true };
			var editor = EditorLayout.Editor(
				"Name:", nameBox,
				"Title:", titleBox,
				"Items:", itemsBox,
				"Groups:", groupList,
				"Linked:", linkedLabel);

			// Controls added later dock first, so the tool strip takes the top edge, the tenant
			// label sits below it, and the splitter sits to the right of the agenda list.
			Controls.Add(editor);
			Controls.Add(new Splitter { Dock = DockStyle.Left });
			Controls.Add(agendaList);
			Controls.Add(tenantLabel);
			Controls.Add(toolStrip);
		}

		/// <summary>
		/// Reloads agendas and groups (after a tenant change also from a background thread).
		/// </summary>
		public void RefreshView()
		{
			if (EditorLayout.Marshal(this, viewThread, RefreshView))
			{
				return;
			}
			tenantLabel.Text = Presenter.TenantRepository.SelectedTenant != null ? "Tenant: " + Presenter.TenantRepository.SelectedTenant.Name : "";
			Presenter.ReloadAgendas();
			Presenter.ReloadGroups();
			UpdateAgendas();
			UpdateGroups();
		}

		public void UpdateAgendas()
		{
			showing = true;
			// Assigning the data source changes the selection, which is why showing is set. The
			// current agenda is looked up by Id because the reloaded objects are not the same
			// instances, and without a match nothing is selected.
			agendaList.DataSource = Presenter.TenantAgendas.ToList();
			var current = Presenter.CurrentAgenda;
			agendaList.SelectedItem = current != null ? agendaList.Items.Cast<Agenda>().FirstOrDefault(a => a.Id == current.Id) : null;
			showing = false;
			// ShowCurrent runs after showing is cleared, so the editor shows the presenter's
			// current agenda whatever the list selected.
			ShowCurrent();
		}

		public void UpdateGroups()
		{
			if (EditorLayout.Marshal(this, viewThread, UpdateGroups))
			{
				return;
			}
			// The group list is rebuilt from the presenter, and ShowCurrent then reapplies the
			// check marks that the rebuild cleared.
			groupList.Items.Clear();
			foreach (var group in Presenter.Groups)
			{
				groupList.Items.Add(group);
			}
			ShowCurrent();
		}

		protected override void OnPresenterConnected(IAgendaEditorPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			// The first load happens here, because Presenter is unavailable until it is connected.
			RefreshView();
		}

		private void ShowCurrent()
		{
			var agenda = Presenter.CurrentAgenda;
			nameBox.Text = agenda != null ? agenda.Name : "";
			titleBox.Text = agenda != null ? agenda.Title : "";
			itemsBox.Text = agenda != null && agenda.Items != null ? string.Join(Environment.NewLine, agenda.Items) : "";
			// Groups are checked by Id. The linked label names each linked id found in
			// GroupRepository and leaves out ids that it cannot resolve.
			var linked = Presenter.CurrentAgendaGroupIds.ToList();
			for (int i = 0; i < groupList.Items.Count; i++)
			{
				groupList.SetItemChecked(i, linked.Contains(((IGroup)groupList.Items[i]).Id));
			}
			linkedLabel.Text = string.Join(", ", linked.Select(id => Presenter.GroupRepository.GetById(id)).Where(g => g != null).Select(g => g.Name));
		}

		private void OnNew(object sender, EventArgs e)
		{
			// The list is cleared under showing so the handler does not replace the newly created
			// agenda with a list selection.
			Presenter.CreateAgenda();
			showing = true;
			agendaList.SelectedItem = null;
			showing = false;
			ShowCurrent();
		}

		private void OnSave(object sender, EventArgs e)
		{
			var agenda = Presenter.CurrentAgenda;
			if (agenda == null)
			{
				return;
			}
			agenda.Name = nameBox.Text;
			agenda.Title = titleBox.Text;
			// Blank or whitespace-only lines are dropped while other lines keep their spacing. For
			// example, "a", "" and " b" give ["a", " b"].
			agenda.Items = itemsBox.Lines.Where(line => line.Trim().Length > 0).ToArray();
			// The agenda is saved before its group links are updated; the list is then reloaded
			// and the agenda reselected by Id.
			Presenter.SaveAgenda();
			Presenter.UpdateAgendaGroups(groupList.CheckedItems.Cast<IGroup>().Select(g => g.Id).ToArray());
			Presenter.ReloadAgendas();
			UpdateAgendas();
		}

		private void OnDelete(object sender, EventArgs e)
		{
			// After a delete the list is reloaded, and UpdateAgendas shows whatever the presenter
			// then holds as current.
			Presenter.DeleteAgenda();
			Presenter.ReloadAgendas();
			UpdateAgendas();
		}
	}
}
