/*
 * Lists the theme tenants, shows screenshots of the selected one, and sets the current tenant's
 * theme by storing the theme tenant's name in that tenant's Description. The presenter holds the
 * current tenant, the theme tenant list and the screenshot links per theme id; UpdateThemes reads
 * them on load and after an apply or a reload. Screenshots are downloaded through MediaRequest
 * whenever the selection changes, and the previous pictures are disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Media;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The theme tenants with their screenshots; the chosen theme is written into the current
	/// tenant's description and saved.
	/// </summary>
	public class ThemeSwitcherView : PresentedDockContent<IThemeSwitcherPresenter>, IThemeSwitcherView
	{
		private readonly Label tenantLabel;
		private readonly ListBox themeList;
		private readonly FlowLayoutPanel screenshotPanel;

		[Inject]
		public IMediaRequest MediaRequest { get; set; }

		public ThemeSwitcherView()
		{
			Text = "Theme switcher";

			tenantLabel = new Label { Name = "tenantLabel", Dock = DockStyle.Top, Height = 28, Padding = new Padding(4, 8, 0, 0) };
			themeList = new ListBox { Name = "themeList", Dock = DockStyle.Left, Width = 220, IntegralHeight = false };
			themeList.SelectedIndexChanged += (sender, e) => ShowScreenshots();
			screenshotPanel = new FlowLayoutPanel { Name = "screenshotPanel", Dock = DockStyle.Fill, AutoScroll = true };

			Controls.Add(screenshotPanel);
			Controls.Add(themeList);
			// The button bar is added after the Fill panel and the list, so it is docked before
			// them.
			Controls.Add(MediaViewLayout.Buttons(
				MediaViewLayout.Button("applyButton", "Use this theme", Apply),
				MediaViewLayout.Button("reloadButton", "Reload", Reload)));
			Controls.Add(tenantLabel);
			// The list follows a change of the theme kind when the document is entered again.
			Enter += (sender, e) =>
			{
				if (Presenter.NeedsThemeUpdate())
				{
					Reload();
				}
			};
		}

		/// <summary>
		/// Shows the theme tenants and the current tenant with its theme.
		/// </summary>
		public void UpdateThemes()
		{
			var tenant = Presenter.CurrentTenant;
			// The tenant's Description is shown as its theme, because Apply stores the theme
			// there.
			tenantLabel.Text = tenant != null ? string.Format("Tenant {0}, theme: {1}", tenant.Name, tenant.Description) : "";
			themeList.Items.Clear();
			themeList.Items.AddRange(Presenter.ThemeTenants.Cast<object>().ToArray());
			// The current theme is found by matching a theme name to the tenant's Description;
			// when none matches, nothing is selected and no screenshots appear.
			themeList.SelectedItem = Presenter.ThemeTenants.FirstOrDefault(t => tenant != null && t.Name == tenant.Description);
			ShowScreenshots();
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			UpdateThemes();
		}

		private void Reload()
		{
			Presenter.UpdateThemeTenants();
			UpdateThemes();
		}

		private void Apply()
		{
			var theme = themeList.SelectedItem as ITenant;
			if (theme != null && Presenter.CurrentTenant != null)
			{
				Presenter.CurrentTenant.Description = theme.Name;
				// UpdateThemes then reselects the theme through the new Description.
				Presenter.SaveTenant();
				UpdateThemes();
			}
		}

		/// <summary>
		/// The screenshots of the selected theme, downloaded from the links the presenter collected.
		/// </summary>
		private void ShowScreenshots()
		{
			// Copied with ToArray because disposing a control removes it from the panel's
			// collection; each image is disposed together with its box.
			foreach (var picture in screenshotPanel.Controls.Cast<PictureBox>().ToArray())
			{
				picture.Image?.Dispose();
				picture.Dispose();
			}
			var theme = themeList.SelectedItem as ITenant;
			Dictionary<int, string> links;
			// No pictures are shown when no theme is selected or the presenter has no links for
			// its id.
			if (theme == null || !Presenter.ScreenshotLinks.TryGetValue(theme.Id, out links))
			{
				return;
			}
			// Pictures are added in the order of the link keys.
			foreach (var link in links.OrderBy(l => l.Key))
			{
				screenshotPanel.Controls.Add(new PictureBox
				{
					Size = new Size(320, 200),
					SizeMode = PictureBoxSizeMode.Zoom,
					BorderStyle = BorderStyle.FixedSingle,
					Image = MediaRequest.DownloadImage(link.Value, null),
				});
			}
		}
	}
}
