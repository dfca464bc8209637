/*
 * A user control lists servers in a three-column details view, each row's Tag holding its IServer.
 * Add and Remove go to the presenter, and Remove passes the single selected server or null.
 * Setting Presenter also sets the presenter's View back to this control.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// Part of the tenant editor: the servers mapped to the tenant, with Add and Remove.
	/// </summary>
	public class ServerAssignmentView : UserControl, IServerAssignmentView
	{
		private readonly ListView serverList;
		private IServerAssignmentPresenter presenter;

		public ServerAssignmentView()
		{
			// Single selection, kept visible when the list loses focus, so Remove acts on what the
			// user sees selected.
			serverList = new ListView { Name = "serverList", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
			serverList.Columns.Add("Server", 180);
			serverList.Columns.Add("Type", 110);
			serverList.Columns.Add("Host", 160);

			var addButton = new Button { Name = "addServerButton", Text = "Add…", AutoSize = true };
			addButton.Click += (sender, e) => Presenter.Add();
			var removeButton = new Button { Name = "removeServerButton", Text = "Remove", AutoSize = true };
			// Passes null when no row is selected.
			removeButton.Click += (sender, e) => Presenter.Remove(serverList.SelectedItems.Count == 1 ? (IServer)serverList.SelectedItems[0].Tag : null);
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
			buttons.Controls.AddRange(new Control[] { addButton, removeButton });

			// The button panel, added last, docks to the bottom first, and the list fills the
			// rest.
			Controls.Add(serverList);
			Controls.Add(buttons);
		}

		public IServerAssignmentPresenter Presenter
		{
			get { return presenter; }
			set
			{
				presenter = value;
				presenter.View = this;
			}
		}

		public void Show(IEnumerable<IServer> servers)
		{
			serverList.BeginUpdate();
			serverList.Items.Clear();
			// A null sequence clears the list.
			foreach (var server in servers ?? new IServer[0])
			{
				// Tag keeps the server object for Remove to hand back.
				serverList.Items.Add(new ListViewItem(new[] { server.Name, server.Type.ToString(), server.Host }) { Tag = server });
			}
			serverList.EndUpdate();
		}
	}
}
