/*
 * Shows the pre- and post-contact surveys filled in a date range in two lists, and the name and
 * value fields of the picked survey in a third. RefreshSurveys copies the pickers into the
 * presenter's Start and End, asks it to reload through the filter text, then refills both lists
 * and keeps each survey object in its item's Tag. Selecting a row hands that Tag back to the
 * presenter as the current survey, reloads its fields by the survey's Guid and lists them. The
 * first refresh runs from OnPresenterConnected, because every step reads the presenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Reporting;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ReportingClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The pre- and post-contact surveys filled in a period, narrowed by a filter on session id or
	/// survey id, and the fields of the selected survey.
	/// </summary>
	public class SurveyEditorView : PresentedDockContent<ISurveyEditorPresenter>, ISurveyEditorView
	{
		/// <summary>
		/// The thread that built the view, passed to EditorLayout.Marshal so RefreshSurveys can
		/// tell when it is called from another thread.
		/// </summary>
		private readonly System.Threading.Thread viewThread = System.Threading.Thread.CurrentThread;
		private readonly DateTimePicker startPicker;
		private readonly DateTimePicker endPicker;
		private readonly ToolStripTextBox filterBox;
		private readonly ListView presurveyList;
		private readonly ListView postsurveyList;
		private readonly ListView fieldList;

		public SurveyEditorView()
		{
			Text = "Surveys";

			// The default period starts seven days back and ends on tomorrow's date.
			// RefreshSurveys then adds one more day to the end.
			startPicker = new DateTimePicker { Name = "startPicker", Value = DateTime.Today.AddDays(-7), Format = DateTimePickerFormat.Short, Width = 110 };
			endPicker = new DateTimePicker { Name = "endPicker", Value = DateTime.Today.AddDays(1), Format = DateTimePickerFormat.Short, Width = 110 };
			// AutoSize is off so that the fixed width of 160 holds inside the tool strip.
			filterBox = new ToolStripTextBox { Name = "filterBox", AutoSize = false, Width = 160 };
			var toolStrip = new ToolStrip { GripStyle = ToolStripGripStyle.Hidden };
			toolStrip.Items.Add(new ToolStripLabel("From:"));
			toolStrip.Items.Add(new ToolStripControlHost(startPicker));
			toolStrip.Items.Add(new ToolStripLabel("to:"));
			toolStrip.Items.Add(new ToolStripControlHost(endPicker));
			toolStrip.Items.Add(new ToolStripLabel("Filter:"));
			toolStrip.Items.Add(filterBox);
			toolStrip.Items.Add(EditorLayout.Button("Show", "showButton", (s, e) => RefreshSurveys()));

			presurveyList = SurveyList("presurveyList", "Pre-contact surveys");
			// The Tag is cast to FilledPresurvey and becomes CurrentPresurvey. Its fields are then
			// reloaded by Guid and read from PresurveyField as name and value pairs.
			presurveyList.SelectedIndexChanged += (s, e) => ShowFields(presurveyList, survey =>
			{
				Presenter.CurrentPresurvey = (FilledPresurvey)survey;
				Presenter.ReloadSurveyField(Presenter.CurrentPresurvey.Guid);
				return Presenter.PresurveyField.Select(f => new[] { f.Name, f.Value });
			});
			postsurveyList = SurveyList("postsurveyList", "Post-contact surveys");
			// This is the post-contact twin of the handler above. It uses the same
			// ReloadSurveyField call but reads PostsurveyField.
			postsurveyList.SelectedIndexChanged += (s, e) => ShowFields(postsurveyList, survey =>
			{
				Presenter.CurrentPostsurvey = (FilledPostsurvey)survey;
				Presenter.ReloadSurveyField(Presenter.CurrentPostsurvey.Guid);
				return Presenter.PostsurveyField.Select(f => new[] { f.Name, f.Value });
			});
			fieldList = new ListView { Name = "fieldList", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
			fieldList.Columns.Add("Field", 160);
			fieldList.Columns.Add("Value", 400);

			// The two survey lists share the top band equally, side by side, in a fixed height of
			// 220.
			var lists = new TableLayoutPanel { Dock = DockStyle.Top, Height = 220, ColumnCount = 2 };
			lists.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
			lists.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
			lists.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
			lists.Controls.Add(presurveyList);
			lists.Controls.Add(postsurveyList);

			// Docked controls are laid out in reverse order of adding. The tool strip takes the
			// top, the lists go below it, then the splitter, and the field list fills what
			// remains.
			Controls.Add(fieldList);
			Controls.Add(new Splitter { Dock = DockStyle.Top });
			Controls.Add(lists);
			Controls.Add(toolStrip);
		}

		/// <summary>
		/// Loads the surveys of the chosen period through the filter (after a tenant change also
		/// from a background thread).
		/// </summary>
		public void RefreshSurveys()
		{
			// When Marshal returns true, this call ends here without touching the controls itself.
			if (EditorLayout.Marshal(this, viewThread, RefreshSurveys))
			{
				return;
			}
			Presenter.Start = startPicker.Value.Date;
			// End is midnight after the picked end day, so a pick of the 11th passes the 12th at
			// 00:00.
			Presenter.End = endPicker.Value.Date.AddDays(1);
			Presenter.ReloadSurvey(filterBox.Text);
			// Each row shows the session id, the survey Guid and the creation time. The survey
			// itself rides along as the key and becomes the Tag.
			Fill(presurveyList, Presenter.Presurvey.Select(s => new KeyValuePair<object, string[]>(s, new[] { s.SessionId, s.Guid, s.Created.ToString("g") })));
			Fill(postsurveyList, Presenter.Postsurvey.Select(s => new KeyValuePair<object, string[]>(s, new[] { s.SessionId, s.Guid, s.Created.ToString("g") })));
			// Refilling drops any selection, so the fields of the previous survey are cleared to
			// match.
			fieldList.Items.Clear();
		}

		protected override void OnPresenterConnected(ISurveyEditorPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			RefreshSurveys();
		}

		private static ListView SurveyList(string name, string caption)
		{
			var list = new ListView { Name = name, Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
			list.Columns.Add(caption + ": session", 160);
			list.Columns.Add("Survey", 120);
			list.Columns.Add("Filled", 120);
			return list;
		}

		/// <summary>
		/// BeginUpdate and EndUpdate hold off redrawing while the list is cleared and refilled.
		/// </summary>
		private static void Fill(ListView list, IEnumerable<KeyValuePair<object, string[]>> rows)
		{
			list.BeginUpdate();
			list.Items.Clear();
			foreach (var row in rows)
			{
				list.Items.Add(new ListViewItem(row.Value) { Tag = row.Key });
			}
			list.EndUpdate();
		}

		private void ShowFields(ListView list, Func<object, IEnumerable<string[]>> load)
		{
			// The selection event also fires when a row loses its selection. With nothing
			// selected, the fields shown before stay as they are.
			if (list.SelectedItems.Count == 0)
			{
				return;
			}
			fieldList.Items.Clear();
			foreach (var field in load(list.SelectedItems[0].Tag))
			{
				fieldList.Items.Add(new ListViewItem(field));
			}
		}
	}
}
