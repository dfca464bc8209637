/*
 * Shows the tenant's portal address read-only and its configuration XML in an editable monospace
 * box. Reload reads both again from the presenter, and Save sends the XML text back and shows the
 * presenter's result string. The two theme dialogs come from Kernel. One receives the current XML
 * as the portal template, and the other returns a theme's portal template into the editor, where
 * it is stored only by a later Save.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The portal configuration XML of the selected tenant, its address, and the theme dialogs:
	/// the XML saved as a theme file, or a theme's portal template loaded into the editor.
	/// </summary>
	public class PortalEditorView : PresentedDockContent<IPortalEditorPresenter>, IPortalEditorView
	{
		private readonly TextBox uriBox;
		private readonly TextBox xmlBox;
		private readonly TextBox resultBox;

		public PortalEditorView()
		{
			Text = "Portal";

			var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
			bar.Controls.Add(MediaViewLayout.Button("reloadButton", "Reload", ShowConfiguration));
			bar.Controls.Add(MediaViewLayout.Button("saveButton", "Save", () => resultBox.Text = Presenter.SaveConfiguration(xmlBox.Text)));
			bar.Controls.Add(MediaViewLayout.Button("saveThemeButton", "Save as theme...", OnSaveTheme));
			bar.Controls.Add(MediaViewLayout.Button("loadThemeButton", "Load theme...", OnLoadTheme));
			uriBox = new TextBox { Name = "uriBox", Dock = DockStyle.Top, ReadOnly = true };
			// AcceptsTab lets Tab indent the XML, and with no word wrap long lines scroll
			// sideways.
			xmlBox = new TextBox { Name = "xmlBox", Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, AcceptsTab = true, Font = new Font(FontFamily.GenericMonospace, 9f) };
			resultBox = new TextBox { Name = "resultBox", Dock = DockStyle.Bottom, ReadOnly = true };

			Controls.Add(xmlBox);
			Controls.Add(resultBox);
			Controls.Add(uriBox);
			Controls.Add(bar);
		}

		protected override void OnPresenterConnected(IPortalEditorPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			ShowConfiguration();
		}

		private void ShowConfiguration()
		{
			uriBox.Text = Presenter.PortalUri;
			xmlBox.Text = Presenter.LoadConfiguration();
			// Clears the result of any earlier save.
			resultBox.Text = "";
		}

		private void OnSaveTheme()
		{
			var creator = Kernel.Get<IThemeCreatorView>();
			creator.AddTemplate(TemplateType.Portal, xmlBox.Text);
			creator.DetectThemeColors("Portal");
			creator.ShowDialog(this);
			((IDisposable)creator).Dispose();
		}

		private void OnLoadTheme()
		{
			var loader = Kernel.Get<IThemeLoaderView>();
			// Only OK takes the template. A theme without a portal template leaves the XML
			// unchanged, and the result box says so.
			if (loader.ShowDialog(this) == DialogResult.OK)
			{
				var xml = loader.GetTemplate(TemplateType.Portal);
				if (xml != null)
					xmlBox.Text = xml;
				resultBox.Text = xml != null ? "Portal template of the theme loaded; Save stores it." : "The theme has no portal template.";
			}
			((IDisposable)loader).Dispose();
		}
	}
}
