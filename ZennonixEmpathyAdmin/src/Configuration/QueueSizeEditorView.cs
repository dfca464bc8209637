/*
 * A modal dialog lists every group the presenter offers in a grid, with its queue size as editable
 * text, and on OK writes back only the sizes that changed before closing with OK. The presenter
 * arrives by property injection; its setter links the presenter to the view and fills the grid
 * right away. Each row keeps its group id in Tag, so the OK handler can map rows back to groups. A
 * cell that is not a plain number stops the save before anything is written.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// Dialog of the group editor: the queue size of each group of the tenant; an empty size means
	/// no limit. OK saves the sizes that changed.
	/// </summary>
	public class QueueSizeEditorView : Form, IQueueSizeEditorView
	{
		/// <summary>
		/// Column 0 holds the group name and is read-only. Column 1 holds the size as text.
		/// </summary>
		private readonly DataGridView grid;
		private IQueueSizePresenter presenter;

		public QueueSizeEditorView()
		{
			Text = "Queue sizes";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(420, 320);

			grid = new DataGridView
			{
				Name = "queueSizeGrid", Location = new Point(12, 12), Size = new Size(396, 256),
				AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
				AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
			};
			grid.Columns.Add("group", "Group");
			grid.Columns.Add("size", "Queue size (empty: no limit)");
			// Only the size column can be edited.
			grid.Columns[0].ReadOnly = true;

			var okButton = new Button { Name = "okButton", Text = "OK", Location = new Point(240, 280), Size = new Size(80, 28) };
			okButton.Click += OnOk;
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(328, 280), Size = new Size(80, 28) };
			Controls.AddRange(new Control[] { grid, okButton, cancelButton });
			// Enter runs OnOk. Unlike Cancel, the OK button has no DialogResult, so the dialog
			// stays open until OnOk sets one.
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		[Inject]
		public IUserInteraction UserInteraction { get; set; }

		[Inject]
		public IQueueSizePresenter Presenter
		{
			get { return presenter; }
			set
			{
				// SetView runs before RefreshGroups, which reads Presenter to fill the grid.
				presenter = value;
				presenter.SetView(this);
				RefreshGroups();
			}
		}

		public void RefreshGroups()
		{
			grid.Rows.Clear();
			foreach (var group in Presenter.Groups)
			{
				var size = Presenter.GetQueueSize(group.Id);
				// A negative size shows as an empty cell and any other size as invariant digits,
				// e.g. -1 gives "" and 25 gives "25". Rows.Add returns the new row's index.
				var row = grid.Rows[grid.Rows.Add(group.Name, size < 0 ? "" : size.ToString(CultureInfo.InvariantCulture))];
				// OnOk reads this back with an (int) cast to know which group a row belongs to.
				row.Tag = group.Id;
			}
		}

		private void OnOk(object sender, EventArgs e)
		{
			// Commits a cell still being edited, so its text is in Value.
			grid.EndEdit();
			var sizes = new int[grid.Rows.Count];
			for (int i = 0; i < sizes.Length; i++)
			{
				// A null cell value converts to "", so an empty cell means no limit.
				var text = Convert.ToString(grid.Rows[i].Cells[1].Value).Trim();
				sizes[i] = -1;
				// NumberStyles.None accepts digits only: "12" parses, but "-3", "+3", "1,000" and
				// values above int.MaxValue fail. Empty text keeps the -1 set just before.
				if (text.Length > 0 && !int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out sizes[i]))
				{
					// The first bad row is reported with its group name and text. The return
					// leaves the dialog open and saves nothing.
					UserInteraction.Notify("InvalidQueueSize", grid.Rows[i].Cells[0].Value, text);
					return;
				}
			}
			// This pass runs only when every row parsed, so a bad entry never leaves some sizes
			// saved and others not.
			for (int i = 0; i < sizes.Length; i++)
			{
				var groupId = (int)grid.Rows[i].Tag;
				// Only differing sizes are saved, e.g. a stored -1 with an empty cell is skipped.
				if (sizes[i] != Presenter.GetQueueSize(groupId))
				{
					Presenter.SaveQueueSize(groupId, sizes[i]);
				}
			}
			// Setting DialogResult closes the modal dialog.
			DialogResult = DialogResult.OK;
		}
	}
}
