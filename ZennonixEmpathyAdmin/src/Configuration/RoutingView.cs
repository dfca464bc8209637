/*
 * A dockable view lists the presenter's routings and edits the Name of the selected one through a
 * FieldEditor. Toolbar buttons call the presenter and then redraw the list. The filling flag stops
 * selection events raised while RefreshRoutings refills the list from writing back to the
 * presenter. Save and Delete act only when a routing is selected.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The routings of the selected tenant: list, name of the selected one, New/Save/Delete/Reload.
	/// </summary>
	public class RoutingView : PresentedDockContent<IRoutingPresenter>, IRoutingView
	{
		private readonly ListBox routingList;
		private readonly FieldEditor editor;
		/// <summary>
		/// True while RefreshRoutings changes the list, so the selection handler ignores those
		/// changes.
		/// </summary>
		private bool filling;

		public RoutingView()
		{
			Text = "Routings";

			var toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
			toolStrip.Items.AddRange(new ToolStripItem[]
			{
				EditorLayout.Button("New", "newButton", (sender, e) => { Presenter.NewRouting(); RefreshRoutings(); }),
				EditorLayout.Button("Save", "saveButton", (sender, e) => Change(Presenter.SaveRouting)),
				EditorLayout.Button("Delete", "deleteButton", (sender, e) => Change(Presenter.DeleteRouting)),
				EditorLayout.Button("Reload", "reloadButton", (sender, e) => { Presenter.LoadRoutings(); RefreshRoutings(); }),
			});

			routingList = new ListBox { Name = "routingList", Dock = DockStyle.Left, Width = 240, IntegralHeight = false, DisplayMember = "Name" };
			routingList.SelectedIndexChanged += (sender, e) =>
			{
				// Only selections made by the user reach the presenter.
				if (!filling)
				{
					Presenter.CurrentRouting = (Routing)routingList.SelectedItem;
					// The lambda reads the editor field when it runs, after the constructor has
					// assigned it below.
					editor.Edited = Presenter.CurrentRouting;
				}
			};
			editor = new FieldEditor(typeof(Routing), "Name") { Dock = DockStyle.Fill };

			// Docked controls added later are laid out first. So the tool strip takes the top, the
			// list and then the splitter take the left, and the editor fills the rest.
			Controls.Add(editor);
			Controls.Add(new Splitter { Dock = DockStyle.Left });
			Controls.Add(routingList);
			Controls.Add(toolStrip);
		}

		public void RefreshRoutings()
		{
			// When Marshal returns true, this call ends without touching the controls.
			if (EditorLayout.Marshal(this, RefreshRoutings))
			{
				return;
			}
			filling = true;
			routingList.Items.Clear();
			routingList.Items.AddRange(Presenter.AllRoutings.ToArray());
			// Runs while filling is set, so it does not reach the presenter. A current routing
			// that is not in the list leaves nothing selected.
			routingList.SelectedItem = Presenter.CurrentRouting;
			filling = false;
			// Runs after filling is cleared, and shows the current routing even when it is not in
			// the list.
			editor.Edited = Presenter.CurrentRouting;
		}

		protected override void OnPresenterConnected(IRoutingPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			// Loads before the first fill, so the list starts with the stored routings.
			connectedPresenter.LoadRoutings();
			RefreshRoutings();
		}

		private void Change(Action change)
		{
			// Save and Delete are skipped when no routing is current, and the list is redrawn only
			// after one of them has run.
			if (Presenter.CurrentRouting != null)
			{
				change();
				RefreshRoutings();
			}
		}
	}
}
