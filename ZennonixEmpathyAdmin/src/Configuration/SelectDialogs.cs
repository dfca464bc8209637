/*
 * A fixed-size dialog base class picks one entry from a list, and three subclasses fill it with
 * modules, servers or tenants and return the chosen entry. OK stays disabled until a row is
 * selected, and a double-click on a selected row also confirms. Callers read the choice through
 * the subclass property after the dialog closes. The tenant picker also forwards each edit of its
 * filter box to its injected presenter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// A dialog choosing one entry of a list; OK needs a selected entry.
	/// </summary>
	public class PickListDialog : Form
	{
		/// <summary>
		/// Protected so subclasses can set display options and read the selection.
		/// </summary>
		protected readonly ListBox list;

		public PickListDialog(string caption)
		{
			Text = caption;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(300, 300);

			list = new ListBox { Name = "list", Location = new Point(12, 40), Size = new Size(276, 210), IntegralHeight = false };
			// OK carries DialogResult.OK, so clicking it closes the dialog without a handler.
			var okButton = new Button { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(126, 262), Size = new Size(76, 28) };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(212, 262), Size = new Size(76, 28) };
			// Keeps OK enabled only while an entry is selected.
			list.SelectedIndexChanged += (sender, e) => okButton.Enabled = list.SelectedItem != null;
			list.DoubleClick += (sender, e) => { if (list.SelectedItem != null) DialogResult = DialogResult.OK; };
			// Starts disabled because a fresh list has no selection.
			okButton.Enabled = false;
			Controls.AddRange(new Control[] { list, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// Replaces the whole content. BeginUpdate and EndUpdate hold back redrawing while entries
		/// are added.
		/// </summary>
		protected void ShowEntries(IEnumerable entries)
		{
			list.BeginUpdate();
			list.Items.Clear();
			foreach (var entry in entries)
			{
				list.Items.Add(entry);
			}
			list.EndUpdate();
		}
	}

	/// <summary>
	/// Chooses a catalogue module to assign to a tenant.
	/// </summary>
	public class SelectModuleView : PickListDialog, ISelectModuleView
	{
		public SelectModuleView() : base("Add module")
		{
			// Modules are shown by their Name.
			list.DisplayMember = "Name";
		}

		public IModule SelectedModule
		{
			// Null when nothing is selected.
			get { return (IModule)list.SelectedItem; }
		}

		public void SetAvailableModules(IEnumerable<IModule> modules)
		{
			ShowEntries(modules);
		}
	}

	/// <summary>
	/// Chooses a server to map to a tenant.
	/// </summary>
	public class SelectServerView : PickListDialog, ISelectServerView
	{
		public SelectServerView() : base("Add server")
		{
		}

		public IServer SelectedServer
		{
			// Unwraps the display entry, or gives null when nothing is selected.
			get { return list.SelectedItem != null ? ((ServerEntry)list.SelectedItem).Server : null; }
		}

		public void SetAvailableServers(IEnumerable<IServer> servers)
		{
			// Each server is wrapped so the list shows its ToString text, e.g. a server "A" of
			// type X on host "h" shows "A (X, h)".
			ShowEntries(servers.Select(s => new ServerEntry { Server = s }));
		}

		private class ServerEntry
		{
			public IServer Server;

			public override string ToString()
			{
				return Server.Name + " (" + Server.Type + ", " + Server.Host + ")";
			}
		}
	}

	/// <summary>
	/// Chooses a tenant; the filter narrows the list by name, description, address or contact.
	/// </summary>
	public class SelectTenantView : PickListDialog, ISelectTenantView
	{
		private readonly TextBox filterBox;
		private ISelectTenantPresenter presenter;

		public SelectTenantView() : base("Change tenant")
		{
			filterBox = new TextBox { Name = "filterBox", Location = new Point(12, 12), Width = 276 };
			// Each keystroke passes the whole filter text to the presenter.
			filterBox.TextChanged += (sender, e) => presenter.UpdateFilter(filterBox.Text);
			Controls.Add(filterBox);
		}

		[Inject]
		public ISelectTenantPresenter Presenter
		{
			// There is no getter. Setting the presenter also registers this dialog as its view.
			set
			{
				presenter = value;
				presenter.SetView(this);
			}
		}

		public ITenant SelectedTenant
		{
			get { return (ITenant)list.SelectedItem; }
		}

		/// <summary>
		/// Fills the list with the tenants given; the presenter's filter decides which ones these
		/// are.
		/// </summary>
		public void Initialize(IEnumerable<ITenant> tenants)
		{
			ShowEntries(tenants);
		}
	}
}
