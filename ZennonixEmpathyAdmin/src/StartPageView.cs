/*
 * Shows the current tenant, the user's access level and one tile for each entry of
 * ViewCommands.Documents. Each tile and tool button carries a channel name that the presenter
 * broadcasts when it is clicked. ShowTenant sets the labels and shows the tenant switch only to
 * super users, and RefreshTiles lets the presenter adjust each tile and the tool strip. Changing
 * the tenant opens a selection dialog taken from the kernel and passes the choice to the tenant
 * repository.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Zennonix.Empathy.Admin.ApplicationLogic;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The start page: the selected tenant and a tile per document the user may open. Closing it
	/// only hides it.
	/// </summary>
	public class StartPageView : PresentedDockContent<IStartPagePresenter>, IStartPageView
	{
		private readonly Label tenantLabel;
		private readonly Label accessLabel;
		private readonly ToolStripButton changeTenantButton;
		private readonly ToolStrip toolStrip;
		private readonly FlowLayoutPanel tilePanel;

		public StartPageView()
		{
			Text = "Start page";
			HideOnClose = true;
			DockAreas = DockAreas.Document;

			tenantLabel = new Label { Dock = DockStyle.Top, Height = 40, Font = new Font(Font.FontFamily, 16f, FontStyle.Bold), Padding = new Padding(12, 8, 0, 0) };
			accessLabel = new Label { Dock = DockStyle.Top, Height = 24, Padding = new Padding(14, 0, 0, 0) };

			toolStrip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
			toolStrip.Items.Add(CreateButton("Log", "View.Log"));
			toolStrip.Items.Add(CreateButton("About", "Help.About"));
			changeTenantButton = new ToolStripButton("Change tenant…") { Name = "changeTenantButton", Alignment = ToolStripItemAlignment.Right, Visible = false };
			changeTenantButton.Click += OnChangeTenant;
			toolStrip.Items.Add(changeTenantButton);

			tilePanel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(8) };
			foreach (var document in ViewCommands.Documents)
			{
				// Text is the caption, and Tag is the channel that OnTileClick broadcasts.
				var tile = new Button { Text = document.Key, Tag = document.Value, Size = new Size(180, 64), Margin = new Padding(6) };
				tile.Click += OnTileClick;
				tilePanel.Controls.Add(tile);
			}

			// Docking is laid out from the last-added control first. The tool strip takes the top,
			// the tenant and access labels stack below it, and the tile panel fills the rest.
			Controls.Add(tilePanel);
			Controls.Add(accessLabel);
			Controls.Add(tenantLabel);
			Controls.Add(toolStrip);
		}

		public void ShowTenant(ITenant tenant, bool isSuperUser)
		{
			tenantLabel.Text = tenant.Name;
			changeTenantButton.Visible = isSuperUser;
			accessLabel.Text = isSuperUser ? "Super user: every tenant can be administered." : "Administrator of this tenant.";
		}

		/// <summary>
		/// Asks the commands which tiles and tool buttons the user may see.
		/// </summary>
		public void RefreshTiles()
		{
			foreach (Control tile in tilePanel.Controls)
			{
				Presenter.RefreshTile(tile);
			}
			Presenter.RefreshMenu(toolStrip);
		}

		private ToolStripButton CreateButton(string text, string channel)
		{
			var button = new ToolStripButton(text) { Tag = channel };
			// The lambda captures the channel, so the broadcast does not read the button's Tag.
			button.Click += (sender, e) => Presenter.Broadcast(channel, EventArgs.Empty);
			return button;
		}

		/// <summary>
		/// A super user picks another tenant; selecting it tells the server and every document.
		/// </summary>
		private void OnChangeTenant(object sender, EventArgs e)
		{
			var dialog = Kernel.Get<ISelectTenantView>();
			// A cancelled dialog or an empty selection leaves the tenant unchanged.
			if (dialog.ShowDialog() == DialogResult.OK && dialog.SelectedTenant != null)
			{
				Kernel.Get<ITenantRepository>().SelectTenant(dialog.SelectedTenant, true);
			}
			// The dialog is released whether or not a tenant was chosen.
			Kernel.Release(dialog);
		}

		private void OnTileClick(object sender, EventArgs e)
		{
			Presenter.Broadcast((string)((Control)sender).Tag, EventArgs.Empty);
		}
	}
}
