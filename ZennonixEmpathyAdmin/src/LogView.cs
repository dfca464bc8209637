using System;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Zennonix.Empathy.Admin.ApplicationLogic;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The client log: the lines of the in-memory log, filtered by level and text. Closing it only
	/// hides it.
	/// </summary>
	public class LogView : PresentedDockContent<ILogPresenter>, ILogView
	{
		private readonly ToolStripButton errorsButton;
		private readonly ToolStripButton warningsButton;
		private readonly ToolStripButton messagesButton;
		private readonly ToolStripTextBox filterBox;
		private readonly ListView listView;
		private bool connecting;

		public LogView()
		{
			Text = "Log";
			HideOnClose = true;

			errorsButton = CreateFilterButton("Errors", (presenter, show) => presenter.ShowErrors = show);
			warningsButton = CreateFilterButton("Warnings", (presenter, show) => presenter.ShowWarnings = show);
			messagesButton = CreateFilterButton("Messages", (presenter, show) => presenter.ShowMessages = show);
			filterBox = new ToolStripTextBox { AutoSize = false, Width = 160 };
			filterBox.TextChanged += (sender, e) => Presenter.DisplayFilter = filterBox.Text;
			var clearButton = new ToolStripButton("Clear");
			clearButton.Click += (sender, e) => Presenter.Clear();

			var toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
			toolStrip.Items.AddRange(new ToolStripItem[]
			{
				errorsButton, warningsButton, messagesButton, new ToolStripSeparator(),
				clearButton, new ToolStripSeparator(), new ToolStripLabel("Filter:"), filterBox,
			});

			listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
			listView.Columns.Add("Time", 90);
			listView.Columns.Add("Level", 60);
			listView.Columns.Add("Method", 160);
			listView.Columns.Add("Message", 600);

			Controls.Add(listView);
			Controls.Add(toolStrip);
		}

		/// <summary>
		/// Shows the lines the presenter lets through.
		/// </summary>
		public void Redraw()
		{
			listView.BeginUpdate();
			listView.Items.Clear();
			foreach (var entry in Presenter.Text)
			{
				listView.Items.Add(CreateItem(entry));
			}
			listView.EndUpdate();
		}

		/// <summary>
		/// Adds a new line; lines are logged from any thread, and the oldest drops out beyond the
		/// size of the log.
		/// </summary>
		public void Append(LogEntry entry)
		{
			if (IsDisposed)
			{
				return;
			}
			if (InvokeRequired)
			{
				BeginInvoke((Action<LogEntry>)Append, entry);
				return;
			}
			listView.Items.Add(CreateItem(entry)).EnsureVisible();
			while (listView.Items.Count > Presenter.MaxLines)
			{
				listView.Items.RemoveAt(0);
			}
		}

		protected override void OnPresenterConnected(ILogPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			// The buttons take the presenter's filters without setting them back: the presenter
			// has no view yet to redraw.
			connecting = true;
			errorsButton.Checked = connectedPresenter.ShowErrors;
			warningsButton.Checked = connectedPresenter.ShowWarnings;
			messagesButton.Checked = connectedPresenter.ShowMessages;
			connecting = false;
			Redraw();
		}

		private ToolStripButton CreateFilterButton(string text, Action<ILogPresenter, bool> apply)
		{
			var button = new ToolStripButton(text) { CheckOnClick = true };
			button.CheckedChanged += (sender, e) =>
			{
				if (!connecting)
				{
					apply(Presenter, button.Checked);
				}
			};
			return button;
		}

		private static ListViewItem CreateItem(LogEntry entry)
		{
			return new ListViewItem(new[] { entry.TimeOfDay, entry.LogType.ToString(), entry.Method, entry.Message });
		}
	}
}
