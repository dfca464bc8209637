/*
 * Lists the parameters and localized parameters a presenter passes in, one row each, and edits the
 * value of the selected one. Rows are found again by reference through their Tag, so
 * UpdateParameter and ResetParameter take effect only for the same objects that ShowParameters
 * received. Only entries backed by a stored record can be edited, saved or deleted; Save and
 * Delete hand the selected object to the presenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// Part of a document: the parameters its presenter shows, with the selected one's value
	/// edited, saved or deleted.
	/// </summary>
	public class TenantParametersView : UserControl, ITenantParametersView
	{
		private readonly ListView parameterList;
		private readonly TextBox valueBox;
		private readonly Button saveButton;
		private readonly Button deleteButton;
		private ITenantParametersPresenter presenter;

		public TenantParametersView()
		{
			parameterList = new ListView { Name = "parameterList", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
			parameterList.Columns.Add("Parameter", 220);
			parameterList.Columns.Add("Value", 320);
			parameterList.SelectedIndexChanged += (sender, e) => ShowSelected();

			valueBox = new TextBox { Name = "parameterValueBox", Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
			saveButton = new Button { Name = "parameterSaveButton", Text = "Save", AutoSize = true };
			saveButton.Click += OnSave;
			deleteButton = new Button { Name = "parameterDeleteButton", Text = "Delete", AutoSize = true };
			// Hands the selected parameter to the presenter; the button is enabled only while an
			// editable entry is selected.
			deleteButton.Click += (sender, e) => Presenter.Delete(Selected);
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Right, AutoSize = true, FlowDirection = FlowDirection.TopDown };
			buttons.Controls.AddRange(new Control[] { saveButton, deleteButton });
			var editPanel = new Panel { Dock = DockStyle.Bottom, Height = 80 };
			editPanel.Controls.Add(valueBox);
			editPanel.Controls.Add(buttons);

			Controls.Add(parameterList);
			Controls.Add(editPanel);
			// No row is selected yet, so the view starts with an empty box and the edit controls
			// disabled.
			ShowSelected();
		}

		public ITenantParametersPresenter Presenter
		{
			get { return presenter; }
			set
			{
				presenter = value;
				// The presenter is given this view so it can call ShowParameters, UpdateParameter
				// and ResetParameter.
				presenter.View = this;
			}
		}

		public void ShowParameters(IEnumerable<ITenantParameter> parameters, IEnumerable<ITenantParameter> localizedParameters)
		{
			parameterList.BeginUpdate();
			parameterList.Items.Clear();
			foreach (var parameter in parameters.Concat(localizedParameters))
			{
				// The cells start empty and are filled by ShowParameter, which finds this row by
				// its Tag.
				var item = new ListViewItem(new[] { "", "" }) { Tag = parameter };
				parameterList.Items.Add(item);
				ShowParameter(parameter);
			}
			parameterList.EndUpdate();
			ShowSelected();
		}

		public void UpdateParameter(ITenantParameter parameter)
		{
			ShowParameter(parameter);
		}

		public void ResetParameter(ITenantParameter parameter)
		{
			ShowParameter(parameter);
			// Also refreshes the edit box, so a selected parameter shows its restored value.
			ShowSelected();
		}

		private ITenantParameter Selected
		{
			// null unless exactly one row is selected.
			get { return parameterList.SelectedItems.Count == 1 ? (ITenantParameter)parameterList.SelectedItems[0].Tag : null; }
		}

		private void ShowParameter(ITenantParameter parameter)
		{
			// Compared by reference; a parameter with no row in the list is ignored.
			var item = parameterList.Items.Cast<ListViewItem>().FirstOrDefault(i => i.Tag == parameter);
			if (item != null)
			{
				// The definition's key when one exists, else the parameter's name.
				item.SubItems[0].Text = parameter.Definition != null ? parameter.Definition.Key : parameter.Name;
				item.SubItems[1].Text = parameter.Value;
			}
		}

		private void ShowSelected()
		{
			var parameter = Selected;
			// Entries without a stored record (such as the integrations) are shown, not edited.
			var editable = parameter != null && parameter.Parameter != null;
			valueBox.Text = parameter != null ? parameter.Value : "";
			valueBox.Enabled = saveButton.Enabled = deleteButton.Enabled = editable;
		}

		private void OnSave(object sender, EventArgs e)
		{
			var parameter = Selected;
			// The value is assigned only when it changed, while Save is called in either case.
			if (parameter.Value != valueBox.Text)
			{
				parameter.Value = valueBox.Text;
			}
			Presenter.Save(parameter);
		}
	}
}
