using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using WeifenLuo.WinFormsUI.Docking;
using Zennonix.Empathy.Admin.ApplicationLogic;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The main window: documents, the start page and the log in a dock panel, menus whose item
	/// tags are command channels, and the status bar.
	/// </summary>
	public class MainForm : Form, IMainView
	{
		private readonly DockPanel dockPanel;
		private readonly MenuStrip menuStrip;
		private readonly StatusStrip statusStrip;
		private readonly ToolStripStatusLabel statusLabel;
		private readonly ToolStripProgressBar progressBar;
		private IMainPresenter presenter;
		private StartPageView startPageView;
		private LogView logView;

		public MainForm()
		{
			// The name keys the persisted position, size and dock layout.
			Name = "MainForm";
			Text = "Empathy Administrator";
			ClientSize = new Size(1024, 700);

			// The theme is set before any content is shown.
			dockPanel = new DockPanel { Dock = DockStyle.Fill, Theme = new DefaultDockTheme() };
			// Mono ignores the region that leaves the middle of the auto-hide strip open, so the
			// strip is kept behind the dock windows it would otherwise cover.
			foreach (var strip in dockPanel.Controls.OfType<AutoHideStripBase>().ToList())
			{
				strip.SendToBack();
			}

			statusLabel = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
			progressBar = new ToolStripProgressBar { Visible = false };
			statusStrip = new StatusStrip();
			statusStrip.Items.AddRange(new ToolStripItem[] { statusLabel, progressBar });

			menuStrip = new MenuStrip();
			var fileMenu = CreateMenu("&File", CreateItem("E&xit", "File.Exit"));
			var viewMenu = CreateMenu("&View", ViewCommands.Documents.Select(d => CreateItem(d.Key, d.Value)).ToArray());
			viewMenu.DropDownItems.Add(new ToolStripSeparator());
			viewMenu.DropDownItems.Add(CreateItem("&Log", "View.Log"));
			var helpMenu = CreateMenu("&Help", CreateItem("&Start page", "Help.StartPage"), CreateItem("&About", "Help.About"));
			menuStrip.Items.AddRange(new ToolStripItem[] { fileMenu, viewMenu, helpMenu });

			Controls.Add(dockPanel);
			Controls.Add(statusStrip);
			Controls.Add(menuStrip);
			MainMenuStrip = menuStrip;
		}

		#region injected components

		[Inject]
		public IKernel Kernel { get; set; }

		[Inject]
		public IAppSettings AppSettings { get; set; }

		[Inject]
		public IFormStatePersister FormStatePersister { get; set; }

		[Inject]
		public IDockLayoutPersister DockLayoutPersister { get; set; }

		/// <summary>
		/// Connects the presenter to this view and hands it the status bar.
		/// </summary>
		[Inject]
		public IMainPresenter Presenter
		{
			get { return presenter; }
			set
			{
				presenter = value;
				presenter.SetView(this);
				presenter.AttachStatusBar(new StatusControlConfiguration { TextLabel = statusLabel, ProgressBar = progressBar });
			}
		}

		#endregion

		#region panes

		/// <summary>
		/// The start page, created on first use; the dock layout persister restores it by this
		/// name.
		/// </summary>
		public StartPageView StartPageView
		{
			get
			{
				if (startPageView == null || startPageView.IsDisposed)
				{
					startPageView = (StartPageView)Kernel.Get<IStartPageView>();
				}
				return startPageView;
			}
		}

		/// <summary>
		/// The log window, created on first use; restored by this name.
		/// </summary>
		public LogView LogView
		{
			get
			{
				if (logView == null || logView.IsDisposed)
				{
					logView = (LogView)Kernel.Get<ILogView>();
				}
				return logView;
			}
		}

		public DockPanel DockPanel
		{
			get { return dockPanel; }
		}

		#endregion

		#region IMainView

		public void ToggleVisibility(MainFormComponent component)
		{
			var content = component == MainFormComponent.StartPage ? (DockContent)StartPageView : LogView;
			if (content.DockPanel == null)
			{
				content.Show(dockPanel, component == MainFormComponent.StartPage ? DockState.Document : DockState.DockBottom);
			}
			else if (content.IsHidden)
			{
				content.Show();
			}
			else
			{
				content.Hide();
			}
		}

		public IEnumerable<T> FindAllDocuments<T>(Predicate<T> match)
		{
			return dockPanel.Contents.OfType<T>().Where(document => match(document)).ToList();
		}

		/// <summary>
		/// Activates the open document of type T, or shows the one the creator makes.
		/// </summary>
		public T FocusDocument<T>(Func<T> creator)
		{
			var document = dockPanel.Contents.OfType<T>().FirstOrDefault();
			if (document != null)
			{
				((DockContent)(object)document).Activate();
				return document;
			}
			document = creator();
			((DockContent)(object)document).Show(dockPanel, DockState.Document);
			return document;
		}

		#endregion

		/// <summary>
		/// After connecting: the saved layout is restored, the start page shown and the menus and
		/// tiles follow the rights of the user.
		/// </summary>
		[Subscribe("Connection.Established", Thread = DeliveryThread.UserInterface)]
		public void OnConnectionEstablished(object sender, EventArgs e)
		{
			if (dockPanel.Contents.Count == 0)
			{
				DockLayoutPersister.Load(dockPanel);
			}
			if (StartPageView.DockPanel == null)
			{
				StartPageView.Show(dockPanel, DockState.Document);
			}
			StartPageView.RefreshTiles();
			foreach (ToolStripMenuItem menu in menuStrip.Items)
			{
				presenter.RefreshMenu(menu.DropDownItems);
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (e.Cancel)
			{
				return;
			}
			presenter.ReleaseConnection();
			DockLayoutPersister.Save(dockPanel);
			AppSettings.Save();
		}

		private ToolStripMenuItem CreateMenu(string text, params ToolStripItem[] items)
		{
			var menu = new ToolStripMenuItem(text);
			menu.DropDownItems.AddRange(items);
			menu.DropDownOpening += (sender, e) => presenter.RefreshMenu(menu.DropDownItems);
			return menu;
		}

		private ToolStripMenuItem CreateItem(string text, string channel)
		{
			var item = new ToolStripMenuItem(text) { Tag = channel };
			item.Click += (sender, e) => presenter.Broadcast((string)item.Tag);
			return item;
		}
	}
}
