/*
 * A dockable server view with a name filter, a sorted server list, a field editor for the selected
 * server, a read-only checklist marking the tenants the server serves, and a statistics label.
 * ShowServers reloads from the presenter and refills the list. OnServerSelected then pushes the
 * selection into the presenter and redraws the editor and the tenant checklist. Every button
 * handler acts on Presenter.CurrentServer and then redisplays. The showing flag lets the code tick
 * tenant boxes that the user cannot change.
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
	/// The servers: a list filtered by name, the fields of the selected one, the tenants it serves
	/// and its stream statistics. Delete marks a server deleted; a second Delete removes it.
	/// </summary>
	public class ServerConfigurationView : PresentedDockContent<IServerConfigurationPresenter>, IServerConfigurationView
	{
		private readonly TextBox filterBox;
		private readonly ListBox serverList;
		private readonly FieldEditor editor;
		private readonly CheckedListBox tenantList;
		private readonly Label statisticsLabel;
		/// <summary>
		/// True while OnServerSelected fills the tenant checklist, so its own checks pass the
		/// ItemCheck guard.
		/// </summary>
		private bool showing;

		public ServerConfigurationView()
		{
			Text = "Servers";

			filterBox = new TextBox { Name = "filterBox", Width = 160 };
			// Every edit of the filter reloads from the presenter.
			filterBox.TextChanged += (sender, e) => ShowServers(null);
			var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
			bar.Controls.Add(new Label { Text = "Filter:", AutoSize = true, Margin = new Padding(3, 8, 3, 0) });
			bar.Controls.Add(filterBox);
			bar.Controls.Add(MediaViewLayout.Button("newButton", "New", OnNew));
			bar.Controls.Add(MediaViewLayout.Button("saveButton", "Save", OnSave));
			bar.Controls.Add(MediaViewLayout.Button("deleteButton", "Delete", OnDelete));
			bar.Controls.Add(MediaViewLayout.Button("statisticsButton", "Statistics", OnStatistics));

			serverList = new ListBox { Name = "serverList", Dock = DockStyle.Left, Width = 220, FormattingEnabled = true };
			serverList.Format += (sender, e) =>
			{
				var server = (IServer)e.ListItem;
				// Shows name and type, and marks deleted servers, e.g. "S1 (X, deleted)".
				e.Value = server.Name + " (" + server.Type + (server.State == ObjectState.Deleted ? ", deleted)" : ")");
			};
			serverList.SelectedIndexChanged += (sender, e) => OnServerSelected();

			editor = new FieldEditor(typeof(IServer), "Name", "Description", "Protocol", "Host", "Host2", "Port", "Application",
				"Recording", "SshUsername", "SshPassword", "SmtpUsername", "SmtpPassword", "SmtpUseTls",
				"StreamServerApiUsername", "StreamServerApiPassword", "TurnServerUsername", "TurnServerPassword") { Dock = DockStyle.Fill };

			// ItemCheck also fires for SetItemChecked, so the handler resets NewValue to
			// CurrentValue only while showing is false. This undoes user clicks but keeps the
			// code's own checks.
			tenantList = new CheckedListBox { Name = "tenantList", Dock = DockStyle.Fill, DisplayMember = "Name" };
			// The tenants a server serves are assigned in the tenant editor; here they are shown only.
			tenantList.ItemCheck += (sender, e) => { if (!showing) e.NewValue = e.CurrentValue; };
			statisticsLabel = new Label { Name = "statisticsLabel", Dock = DockStyle.Bottom, Height = 40 };
			// Inside the side panel, the statistics label docks at the bottom, the caption at the
			// top, and the checklist fills the space between them.
			var side = new Panel { Dock = DockStyle.Right, Width = 240 };
			side.Controls.Add(tenantList);
			side.Controls.Add(new Label { Text = "Tenants served", Dock = DockStyle.Top, Height = 20 });
			side.Controls.Add(statisticsLabel);

			Controls.Add(editor);
			Controls.Add(side);
			Controls.Add(serverList);
			Controls.Add(bar);
		}

		protected override void OnPresenterConnected(IServerConfigurationPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			ShowServers(null);
		}

		/// <summary>
		/// Reloads the servers and lists those whose name contains the filter; the given one (or
		/// else the current one) stays selected.
		/// </summary>
		private void ShowServers(IServer select)
		{
			// Id 0 stands for no selection.
			var selectedId = select != null ? select.Id : Presenter.CurrentServer != null ? Presenter.CurrentServer.Id : 0;
			Presenter.ReloadServers(filterBox.Text);
			serverList.BeginUpdate();
			serverList.Items.Clear();
			// A null name counts as "". Matching ignores case, and an empty filter matches every
			// server because IndexOf("") is 0. Results are sorted by name.
			foreach (var server in Presenter.Servers.Where(s => (s.Name ?? "").IndexOf(filterBox.Text, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(s => s.Name))
			{
				serverList.Items.Add(server);
			}
			serverList.EndUpdate();
			// Reselects by id because the reload may return new objects. With id 0, or an id no
			// longer listed, nothing is selected.
			serverList.SelectedItem = serverList.Items.Cast<IServer>().FirstOrDefault(s => s.Id == selectedId && selectedId != 0);
			// Called directly because the selection event does not fire when the selection stays
			// empty.
			OnServerSelected();
		}

		private void OnServerSelected()
		{
			var server = serverList.SelectedItem as IServer;
			Presenter.CurrentServer = server;
			// Clears the statistics so they never belong to another server.
			Presenter.CurrentStatistics = null;
			editor.Edited = server;
			showing = true;
			tenantList.Items.Clear();
			if (server != null)
			{
				var assigned = Presenter.AssignedTenants.Select(t => t.Id).ToList();
				foreach (var tenant in Presenter.AllTenants)
				{
					// Items.Add returns the index, which is used to tick the tenants whose ids are
					// assigned.
					tenantList.SetItemChecked(tenantList.Items.Add(tenant), assigned.Contains(tenant.Id));
				}
			}
			showing = false;
			statisticsLabel.Text = "";
		}

		private void OnNew()
		{
			var server = Presenter.CreateServer();
			// A null result adds nothing to the list.
			if (server == null)
				return;
			serverList.Items.Add(server);
			// Selecting the new entry runs OnServerSelected, which makes it the presenter's
			// current server.
			serverList.SelectedItem = server;
		}

		private void OnSave()
		{
			var server = Presenter.CurrentServer;
			if (server == null)
				return;
			Presenter.SaveServer();
			// Passing the saved server keeps it selected by id after the reload.
			ShowServers(server);
		}

		private void OnDelete()
		{
			if (Presenter.CurrentServer == null)
				return;
			Presenter.DeleteServer();
			// If the presenter still has a current server whose id is listed, it stays selected.
			ShowServers(null);
		}

		private void OnStatistics()
		{
			if (Presenter.CurrentServer == null)
				return;
			Presenter.GetStreamServerStatistics();
			var statistics = Presenter.CurrentStatistics;
			// Shows "No statistics." when the presenter has none, else the tenant count and, on a
			// second line, the creation time in local time in the "g" format.
			statisticsLabel.Text = statistics == null ? "No statistics."
				: string.Format("Tenants: {0}\nAt: {1:g}", statistics.TenantCount, statistics.Created.ToLocalTime());
		}
	}

	/// <summary>
	/// Asks for the type of a new server.
	/// </summary>
	public class SelectServerTypeView : PickListDialog, ISelectServerTypeView
	{
		public SelectServerTypeView() : base("New server")
		{
			// Media servers are not offered: the presenter has no defaults for them.
			ShowEntries(Enum.GetValues(typeof(ServerType)).Cast<ServerType>().Where(t => t != ServerType.All && t != ServerType.Media));
			// Selecting the first type enables OK from the start.
			list.SelectedIndex = 0;
		}

		public ServerType SelectedType
		{
			// Unboxes the ServerType that ShowEntries put into the list.
			get { return (ServerType)list.SelectedItem; }
		}
	}
}
