/*
 * Edits the colours of a theme in a grid that two dialogs share. One dialog builds a theme file
 * from templates, screenshots and merged theme files. The other loads a theme file so its colours
 * can be adjusted before templates are taken from it. Both dialogs get their presenter by
 * injection, and the setter passes the dialog to the presenter through SetView. The grid writes
 * edits straight into the colour objects of the presenter's list, so the presenter sees new
 * colours and names with no separate save step, and a null file name from the user-interaction
 * service means the user cancelled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The colours of a theme: the original colour, its replacement ("#RRGGBB", editable) and a
	/// name.
	/// </summary>
	public class ThemeColorGrid : DataGridView
	{
		/// <summary>
		/// Empty until ShowColors is called. It then holds the caller's list itself, so the edits
		/// below change the caller's colour objects.
		/// </summary>
		private IList<IThemeColor> colors = new IThemeColor[0];
		/// <summary>
		/// True while ShowColors fills the rows, so the cell writes it makes are not taken as user
		/// edits.
		/// </summary>
		private bool showing;

		/// <summary>
		/// Raised only after an accepted edit of the new-colour column; name edits and rejected
		/// input don't raise it.
		/// </summary>
		public event EventHandler ColorChanged;

		/// <summary>
		/// The column order is fixed as original, new and name at indexes 0, 1 and 2.
		/// OnCellValueChanged picks the property to write by these indexes, so reordering the Add
		/// calls changes what an edit writes.
		/// </summary>
		public ThemeColorGrid()
		{
			Name = "colorGrid";
			AllowUserToAddRows = false;
			AllowUserToDeleteRows = false;
			RowHeadersVisible = false;
			AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			Columns.Add("Original", "Colour");
			Columns.Add("New", "New colour");
			Columns.Add("ColorName", "Name");
			Columns[0].ReadOnly = true;
			CellValueChanged += OnCellValueChanged;
		}

		/// <summary>
		/// Row i shows colors[i], which OnCellValueChanged relies on; rows are added in list order
		/// and users can't add or delete them. Cell backgrounds are forced to alpha 255 so that a
		/// colour whose stored alpha is zero still shows.
		/// </summary>
		public void ShowColors(IList<IThemeColor> themeColors)
		{
			colors = themeColors;
			showing = true;
			Rows.Clear();
			foreach (var color in colors)
			{
				var index = Rows.Add(Hex(color.OriginalColor), Hex(color.NewColor), color.Name);
				Rows[index].Cells[0].Style.BackColor = Color.FromArgb(255, Color.FromArgb(color.OriginalColor));
				Rows[index].Cells[1].Style.BackColor = Color.FromArgb(255, Color.FromArgb(color.NewColor));
			}
			showing = false;
		}

		/// <summary>
		/// Drops the alpha byte and pads to six hex digits, e.g. 0x80001F3C becomes "#001F3C".
		/// </summary>
		private static string Hex(int color)
		{
			return string.Format(CultureInfo.InvariantCulture, "#{0:X06}", color & 0xffffff);
		}

		private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			// Header changes arrive with row index -1 and are skipped.
			if (showing || e.RowIndex < 0)
				return;
			var color = colors[e.RowIndex];
			var text = Convert.ToString(Rows[e.RowIndex].Cells[e.ColumnIndex].Value, CultureInfo.InvariantCulture) ?? "";
			// Name edits are copied as typed, including empty text for a cleared cell.
			if (e.ColumnIndex == 2)
			{
				color.Name = text;
				return;
			}
			int value;
			// The text is accepted with or without a leading #. Example: an original of 0x80123456
			// and typed "#abcdef" give NewColor 0x80ABCDEF. Text that isn't hex, or is above
			// 0xFFFFFF, leaves the colour unchanged and raises no event.
			if (e.ColumnIndex == 1 && int.TryParse(text.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value) && value <= 0xffffff)
			{
				// The alpha of the original colour is kept.
				color.NewColor = (color.OriginalColor & unchecked((int)0xff000000)) | value;
				// Only the new-colour cell is recoloured; the typed text stays as entered and is
				// not reformatted by Hex.
				Rows[e.RowIndex].Cells[1].Style.BackColor = Color.FromArgb(255, Color.FromArgb(value));
				if (ColorChanged != null)
					ColorChanged(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// Builds a theme file from the templates handed in: its name, the colours found in them (to
	/// edit), screenshots, and the colours and screenshots of an existing theme file merged in.
	/// </summary>
	public class ThemeCreatorView : Form, IThemeCreatorView
	{
		private readonly TextBox nameBox;
		private readonly ListBox templateList;
		private readonly ThemeColorGrid colorGrid;
		private readonly ListBox screenshotList;
		private IThemeCreatorPresenter presenter;

		public ThemeCreatorView()
		{
			Text = "Save as theme";
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;
			ClientSize = new Size(560, 460);

			nameBox = new TextBox { Name = "nameBox", Dock = DockStyle.Top };
			// Every text change is copied to the presenter's name, including the changes made by
			// DetectThemeColors and OnMerge.
			nameBox.TextChanged += (sender, e) => presenter.Name = nameBox.Text;
			templateList = new ListBox { Name = "templateList", Dock = DockStyle.Top, Height = 48 };
			colorGrid = new ThemeColorGrid { Dock = DockStyle.Fill };
			screenshotList = new ListBox { Name = "screenshotList", Dock = DockStyle.Bottom, Height = 60 };

			var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34 };
			bar.Controls.Add(MediaViewLayout.Button("addScreenshotButton", "Add screenshot...", OnAddScreenshot));
			bar.Controls.Add(MediaViewLayout.Button("mergeButton", "Merge from...", OnMerge));
			bar.Controls.Add(MediaViewLayout.Button("saveButton", "Save to...", OnSave));
			// Close only ends the dialog; nothing is written unless "Save to..." was used.
			var closeButton = new Button { Text = "Close", Name = "closeButton", DialogResult = DialogResult.OK, AutoSize = true };
			bar.Controls.Add(closeButton);
			CancelButton = closeButton;

			// Docked controls are laid out in reverse order of adding. So the grid, added first,
			// fills what is left, the Name label lands at the very top, and the button bar sits
			// below the screenshot list.
			Controls.Add(colorGrid);
			Controls.Add(new Label { Text = "Colours", Dock = DockStyle.Top, Height = 20 });
			Controls.Add(templateList);
			Controls.Add(new Label { Text = "Templates", Dock = DockStyle.Top, Height = 20 });
			Controls.Add(nameBox);
			Controls.Add(new Label { Text = "Name", Dock = DockStyle.Top, Height = 20 });
			Controls.Add(screenshotList);
			Controls.Add(bar);
		}

		/// <summary>
		/// Setting the presenter also registers this view with it, so the presenter can call back
		/// into the dialog.
		/// </summary>
		[Inject]
		public IThemeCreatorPresenter Presenter
		{
			get { return presenter; }
			set
			{
				presenter = value;
				value.SetView(this);
			}
		}

		[Inject]
		public IUserInteraction UserInteraction { get; set; }

		/// <summary>
		/// Every call reaches the presenter, but each template type is listed only once.
		/// </summary>
		public void AddTemplate(TemplateType templateType, string templateXml)
		{
			presenter.AddTemplate(templateType, templateXml);
			if (!templateList.Items.Contains(templateType))
				templateList.Items.Add(templateType);
		}

		/// <summary>
		/// The order matters: the name is set first, then colours are detected, then the grid is
		/// given the detected list.
		/// </summary>
		public void DetectThemeColors(string themeName)
		{
			nameBox.Text = themeName;
			presenter.DetectThemeColors();
			colorGrid.ShowColors(presenter.ThemeColors);
		}

		private void ShowScreenshots()
		{
			screenshotList.Items.Clear();
			foreach (var screenshot in presenter.Screenshots)
			{
				// Numbers are 1-based and follow list position; for example, a second screenshot
				// of 1024 by 768 reads "Screenshot 2 (1024 x 768)".
				screenshotList.Items.Add(string.Format(CultureInfo.InvariantCulture, "Screenshot {0} ({1} x {2})", screenshotList.Items.Count + 1, screenshot.Width, screenshot.Height));
			}
		}

		private void OnAddScreenshot()
		{
			var fileName = UserInteraction.Load("ScreenshotFile");
			if (fileName == null)
				return;
			// The image loaded from the file is disposed and a Bitmap copy is kept, so the file is
			// not held open by the screenshot.
			using (var image = Image.FromFile(fileName))
			{
				presenter.Screenshots.Add(new Bitmap(image));
			}
			ShowScreenshots();
		}

		private void OnMerge()
		{
			var fileName = UserInteraction.Load("ThemeFile");
			if (fileName == null)
				return;
			// A merge can change the name, the colours and the screenshots, so all three are shown
			// again from the presenter afterwards.
			presenter.MergeFromXml(fileName);
			nameBox.Text = presenter.Name;
			colorGrid.ShowColors(presenter.ThemeColors);
			ShowScreenshots();
		}

		private void OnSave()
		{
			// The presenter's name is offered as the default file name.
			var fileName = UserInteraction.Save("ThemeFile", presenter.Name);
			if (fileName != null)
				presenter.SaveToXml(fileName);
		}
	}

	/// <summary>
	/// Loads a theme file and shows its colours (the replacements editable) and its first
	/// screenshot in them; GetTemplate gives a template with the colours replaced.
	/// </summary>
	public class ThemeLoaderView : Form, IThemeLoaderView
	{
		private readonly Label nameLabel;
		private readonly ThemeColorGrid colorGrid;
		private readonly PictureBox screenshotBox;
		private readonly Button okButton;
		private IThemeLoaderPresenter presenter;

		public ThemeLoaderView()
		{
			Text = "Load theme";
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;
			ClientSize = new Size(560, 460);

			nameLabel = new Label { Name = "nameLabel", Dock = DockStyle.Top, Height = 24 };
			colorGrid = new ThemeColorGrid { Dock = DockStyle.Fill };
			// Each accepted colour edit fetches the first screenshot from the presenter again.
			colorGrid.ColorChanged += (sender, e) => ShowScreenshot();
			screenshotBox = new PictureBox { Name = "screenshotBox", Dock = DockStyle.Bottom, Height = 140, SizeMode = PictureBoxSizeMode.Zoom };

			var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34 };
			var loadButton = new Button { Text = "Load...", Name = "loadButton", AutoSize = true };
			loadButton.Click += (sender, e) => OnLoad();
			// OK stays disabled until a theme file has loaded successfully.
			okButton = new Button { Text = "OK", Name = "okButton", DialogResult = DialogResult.OK, AutoSize = true, Enabled = false };
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, AutoSize = true };
			bar.Controls.AddRange(new Control[] { loadButton, okButton, cancelButton });
			CancelButton = cancelButton;

			Controls.Add(colorGrid);
			Controls.Add(nameLabel);
			Controls.Add(screenshotBox);
			Controls.Add(bar);
		}

		[Inject]
		public IThemeLoaderPresenter Presenter
		{
			get { return presenter; }
			set
			{
				presenter = value;
				value.SetView(this);
			}
		}

		[Inject]
		public IUserInteraction UserInteraction { get; set; }

		public string GetTemplate(TemplateType templateType)
		{
			return presenter.GetTemplate(templateType);
		}

		private void OnLoad()
		{
			var fileName = UserInteraction.Load("ThemeFile");
			// A cancelled file choice or a failed load leaves the dialog as it was.
			if (fileName == null || !presenter.LoadFromXml(fileName))
				return;
			nameLabel.Text = "Theme: " + presenter.Name;
			colorGrid.ShowColors(presenter.ThemeColors);
			ShowScreenshot();
			okButton.Enabled = true;
		}

		/// <summary>
		/// The box is given the new image before the old one is disposed, so it never holds a
		/// disposed image. With no screenshots the box is cleared.
		/// </summary>
		private void ShowScreenshot()
		{
			var old = screenshotBox.Image;
			screenshotBox.Image = presenter.Screenshots.FirstOrDefault();
			if (old != null)
				old.Dispose();
		}
	}
}
