/*
 * Edits the data fields of one ID-card item in a modal dialog. SetIdCardItem must be called before
 * the dialog is shown, because every reload asks the presenter for the data of that item's id.
 * Each New, Save or Delete goes to the presenter and then reloads the whole list from it,
 * selecting the affected entry again by id. The presenter's current data is kept equal to the list
 * selection.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The data fields of one ID-card item: name, type, visibility and order, with New, Save and
	/// Delete.
	/// </summary>
	public class VideoIdentDataView : Form, IVideoIdentDataView
	{
		/// <summary>
		/// Entries are shown by their Name property.
		/// </summary>
		private readonly ListBox dataList = new ListBox { Name = "dataList", DisplayMember = "Name", Location = new Point(12, 12), Size = new Size(200, 180), IntegralHeight = false };
		private readonly TextBox dataNameBox = new TextBox { Name = "dataNameBox", Location = new Point(320, 12), Width = 180 };
		private readonly ComboBox dataTypeBox = new ComboBox { Name = "dataTypeBox", Location = new Point(320, 42), Width = 180, DropDownStyle = ComboBoxStyle.DropDownList };
		private readonly ComboBox dataVisibilityBox = new ComboBox { Name = "dataVisibilityBox", Location = new Point(320, 72), Width = 180, DropDownStyle = ComboBoxStyle.DropDownList };
		/// <summary>
		/// The range is 0 to 1000, which bounds the order that can be entered.
		/// </summary>
		private readonly NumericUpDown dataSortBox = new NumericUpDown { Name = "dataSortBox", Location = new Point(320, 102), Width = 80, Maximum = 1000 };
		private IVideoIdentDataPresenter presenter;
		private IdCardItem idCardItem;

		public VideoIdentDataView()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(520, 240);

			dataTypeBox.Items.AddRange(Enum.GetValues(typeof(IdCardDataType)).Cast<object>().ToArray());
			dataVisibilityBox.Items.AddRange(Enum.GetValues(typeof(IdCardDataVisibility)).Cast<object>().ToArray());
			dataList.SelectedIndexChanged += (sender, e) => ShowData();
			var closeButton = new Button { Text = "Close", DialogResult = DialogResult.OK, Location = new Point(424, 204) };
			Controls.AddRange(new Control[]
			{
				dataList, dataNameBox, dataTypeBox, dataVisibilityBox, dataSortBox, closeButton,
				Caption("Name", 12), Caption("Type", 42), Caption("Visibility", 72), Caption("Order", 102),
				Button("newDataButton", "New", 12, (sender, e) => NewData()),
				Button("saveDataButton", "Save", 98, (sender, e) => SaveData()),
				Button("deleteDataButton", "Delete", 184, (sender, e) => DeleteData()),
			});
			CancelButton = closeButton;
		}

		[Inject]
		public IVideoIdentDataPresenter Presenter
		{
			set
			{
				presenter = value;
				value.SetView(this);
			}
		}

		/// <summary>
		/// The dialog opens with no field selected, so the editors start empty.
		/// </summary>
		public void SetIdCardItem(IdCardItem idCardItem)
		{
			this.idCardItem = idCardItem;
			Text = "Data fields of " + idCardItem.Name;
			Reload(null);
		}

		private IdCardData Selected
		{
			get { return (IdCardData)dataList.SelectedItem; }
		}

		private void Reload(int? selectedId)
		{
			presenter.ReloadIdCardData(idCardItem.Id);
			dataList.Items.Clear();
			dataList.Items.AddRange(presenter.IdCardDataList.Cast<object>().ToArray());
			// Entries are matched by id because the reload gives new objects. A null id matches
			// none, which leaves nothing selected.
			dataList.SelectedItem = presenter.IdCardDataList.FirstOrDefault(d => d.Id == selectedId);
			ShowData();
		}

		private void ShowData()
		{
			var data = Selected;
			// The presenter's current data follows the selection, and is null when nothing is
			// selected, before the editors are filled.
			presenter.CurrentIdCardData = data;
			dataNameBox.Text = data != null ? data.Name : "";
			dataTypeBox.SelectedItem = data != null ? (object)data.IdCardDataType : null;
			dataVisibilityBox.SelectedItem = data != null ? (object)data.Visibility : null;
			dataSortBox.Value = data != null ? data.SortIndex : 0;
		}

		private void NewData()
		{
			var data = presenter.CreateIdCardData(idCardItem.Id);
			// New fields go after the last one: sort indexes 2 and 5 give 6, and an empty list
			// gives 1. The field is saved at once and then selected by the id it has after saving.
			data.SortIndex = presenter.IdCardDataList.Select(d => d.SortIndex).DefaultIfEmpty(0).Max() + 1;
			presenter.CurrentIdCardData = data;
			presenter.SaveIdCardData();
			Reload(data.Id);
		}

		/// <summary>
		/// Copies every editor into the selected field, saves it through the presenter and reloads,
		/// so the list shows the order the presenter returns.
		/// </summary>
		private void SaveData()
		{
			var data = Selected;
			if (data != null)
			{
				data.Name = dataNameBox.Text;
				data.IdCardDataType = (IdCardDataType)dataTypeBox.SelectedItem;
				data.Visibility = (IdCardDataVisibility)dataVisibilityBox.SelectedItem;
				data.SortIndex = (int)dataSortBox.Value;
				presenter.CurrentIdCardData = data;
				presenter.SaveIdCardData();
				Reload(data.Id);
			}
		}

		/// <summary>
		/// After a deletion nothing is selected and the editors are cleared.
		/// </summary>
		private void DeleteData()
		{
			if (Selected != null)
			{
				presenter.DeleteIdCardData(Selected);
				Reload(null);
			}
		}

		/// <summary>
		/// Places a label to the left of its editor at the same top, moved down 3 pixels to line up
		/// with the box text.
		/// </summary>
		private static Label Caption(string text, int top)
		{
			return new Label { Text = text, Location = new Point(230, top + 3), AutoSize = true };
		}

		/// <summary>
		/// All action buttons sit on the bottom row at y 204; only their left edge differs.
		/// </summary>
		private static Button Button(string name, string text, int left, EventHandler click)
		{
			var button = new Button { Name = name, Text = text, Location = new Point(left, 204) };
			button.Click += click;
			return button;
		}
	}
}
