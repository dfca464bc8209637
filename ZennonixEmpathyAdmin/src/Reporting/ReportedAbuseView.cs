using System;
using System.Linq;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The reported abuse of the selected tenant: filtered by agent (a regular expression), sorted
	/// by date or agent with a click on the column header, and the selected report deleted.
	/// </summary>
	public class ReportedAbuseView : PresentedDockContent<IReportedAbusePresenter>, IReportedAbuseView
	{
		private readonly TextBox filterBox;
		private readonly ListView abuseList;

		public ReportedAbuseView()
		{
			Text = "Reported abuse";

			filterBox = new TextBox { Name = "abuseFilter", Width = 200 };
			filterBox.TextChanged += (sender, e) => Reload();
			var deleteButton = new Button { Name = "deleteAbuse", Text = "Delete", AutoSize = true };
			deleteButton.Click += (sender, e) => DeleteSelected();

			abuseList = new ListView { Name = "abuseList", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
			abuseList.Columns.Add("Date and time", 140);
			abuseList.Columns.Add("Agent", 140);
			abuseList.Columns.Add("Reporter", 140);
			abuseList.Columns.Add("Reason", 400);
			abuseList.ColumnClick += (sender, e) => SortBy(e.Column);

			var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			bar.Controls.Add(new Label { Text = "Agent:", AutoSize = true, Margin = new Padding(3, 6, 3, 0) });
			bar.Controls.Add(filterBox);
			bar.Controls.Add(deleteButton);
			Controls.Add(abuseList);
			Controls.Add(bar);
		}

		protected override void OnPresenterConnected(IReportedAbusePresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			Reload();
		}

		/// <summary>
		/// The presenter sorts by the date (column 0) or the agent (column 1); a second click on the
		/// same column turns the order round.
		/// </summary>
		private void SortBy(int column)
		{
			if (column > 1)
			{
				return;
			}
			Presenter.IsASC = column != Presenter.CurrentSortColum || !Presenter.IsASC;
			Presenter.CurrentSortColum = column;
			Reload();
		}

		private void DeleteSelected()
		{
			if (abuseList.SelectedItems.Count == 1)
			{
				Presenter.CurrentAbuse = (Abuse)abuseList.SelectedItems[0].Tag;
				Presenter.DeleteReportedAbuse();
				Reload();
			}
		}

		private void Reload()
		{
			try
			{
				Presenter.ReloadReportedAbuses(filterBox.Text);
			}
			catch (ArgumentException)
			{
				// A filter that is not yet a whole regular expression keeps the list as it is.
				return;
			}
			abuseList.BeginUpdate();
			abuseList.Items.Clear();
			abuseList.Items.AddRange(Presenter.Abuses.Select(a => new ListViewItem(new[] { a.DateTime.ToString("g"), a.Agent, a.Reporter, a.Reason }) { Tag = a }).ToArray());
			abuseList.EndUpdate();
		}
	}
}
