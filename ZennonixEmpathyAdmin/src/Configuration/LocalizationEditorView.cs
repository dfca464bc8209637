/*
 * Shows the texts of the presenter's current locale and module in a two-column grid, and saves
 * each edit of a text cell at once through the presenter. The showing flag is set while the view
 * fills its combo boxes or grid itself, so the change events raised by that filling are not taken
 * as user edits. Export writes the presenter's CSV text to a file. Import reads such a file, asks
 * for confirmation with the importer's check, then imports it and reloads the grid. File names
 * come from the injected UserInteraction, which both buttons need.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// The global texts of a locale and module, edited in place (each change is saved), and
	/// exported to or imported from a CSV file; an import shows the check of the file first.
	/// </summary>
	public class LocalizationEditorView : PresentedDockContent<ILocalizationEditorPresenter>, ILocalizationEditorView
	{
		private readonly ComboBox localeBox;
		private readonly ComboBox moduleBox;
		private readonly Button exportButton;
		private readonly Button importButton;
		private readonly DataGridView textGrid;
		private readonly Label resultLabel;
		/// <summary>
		/// True only while the view fills controls itself; the combo and cell handlers do nothing
		/// while it is set.
		/// </summary>
		private bool showing;

		public LocalizationEditorView()
		{
			Text = "Localisation";

			localeBox = new ComboBox { Name = "localeBox", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name", Width = 100 };
			// Choosing a locale makes it the presenter's current locale and reloads the grid with
			// its texts.
			localeBox.SelectedIndexChanged += (sender, e) => { if (!showing) { Presenter.CurrentLocale = (LocaleDefinition)localeBox.SelectedItem; ShowTexts(); } };
			moduleBox = new ComboBox { Name = "moduleBox", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name", Width = 160 };
			moduleBox.SelectedIndexChanged += (sender, e) => { if (!showing) { Presenter.CurrentModule = (LocaleModule)moduleBox.SelectedItem; ShowTexts(); } };
			exportButton = new Button { Text = "Export...", Name = "exportButton", AutoSize = true };
			exportButton.Click += (sender, e) => OnExport();
			importButton = new Button { Text = "Import...", Name = "importButton", AutoSize = true };
			importButton.Click += (sender, e) => OnImport();
			var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
			bar.Controls.Add(new Label { Text = "Locale:", AutoSize = true, Margin = new Padding(3, 8, 3, 0) });
			bar.Controls.Add(localeBox);
			bar.Controls.Add(new Label { Text = "Module:", AutoSize = true, Margin = new Padding(3, 8, 3, 0) });
			bar.Controls.AddRange(new Control[] { moduleBox, exportButton, importButton });

			textGrid = new DataGridView { Name = "textGrid", Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
			textGrid.Columns.Add("TextName", "Name");
			textGrid.Columns.Add("TextValue", "Text");
			// The name column is read-only because its value identifies the text that is saved.
			textGrid.Columns[0].ReadOnly = true;
			textGrid.CellValueChanged += OnTextChanged;
			resultLabel = new Label { Name = "resultLabel", Dock = DockStyle.Bottom, Height = 22 };

			Controls.Add(textGrid);
			Controls.Add(resultLabel);
			Controls.Add(bar);
		}

		[Inject]
		public IUserInteraction UserInteraction { get; set; }

		protected override void OnPresenterConnected(ILocalizationEditorPresenter connectedPresenter)
		{
			base.OnPresenterConnected(connectedPresenter);
			// Set so that assigning SelectedItem below does not push the same values back to the
			// presenter and reload the grid before the single ShowTexts at the end.
			showing = true;
			foreach (var locale in connectedPresenter.Locales)
			{
				localeBox.Items.Add(locale);
			}
			foreach (var module in connectedPresenter.Modules)
			{
				moduleBox.Items.Add(module);
			}
			localeBox.SelectedItem = connectedPresenter.CurrentLocale;
			moduleBox.SelectedItem = connectedPresenter.CurrentModule;
			showing = false;
			exportButton.Enabled = connectedPresenter.CanExport;
			importButton.Enabled = connectedPresenter.CanImport;
			ShowTexts();
		}

		private void ShowTexts()
		{
			showing = true;
			textGrid.Rows.Clear();
			foreach (var text in Presenter.FetchLocalization())
			{
				textGrid.Rows.Add(text.Name, text.Value);
			}
			showing = false;
		}

		private void OnTextChanged(object sender, DataGridViewCellEventArgs e)
		{
			// Skips the view's own filling, header cells (row index below zero) and the read-only
			// name column.
			if (showing || e.RowIndex < 0 || e.ColumnIndex != 1)
				return;
			var row = textGrid.Rows[e.RowIndex];
			Presenter.Save(new LocaleItem
			{
				Locale = Presenter.CurrentLocale.Name,
				Module = Presenter.CurrentModule.Name,
				Name = (string)row.Cells[0].Value,
				Value = Convert.ToString(row.Cells[1].Value) ?? "",
			});
			resultLabel.Text = "Saved: " + row.Cells[0].Value;
		}

		private void OnExport()
		{
			var fileName = UserInteraction.Save("LanguageItemsFile");
			// A null file name ends the export with nothing written.
			if (fileName == null)
				return;
			// Written as UTF-8, the encoding that OnImport reads with.
			File.WriteAllText(fileName, Presenter.ExportLanguageItems(), Encoding.UTF8);
			resultLabel.Text = "Exported to " + fileName;
		}

		private void OnImport()
		{
			var fileName = UserInteraction.Load("LanguageItemsFile");
			if (fileName == null)
				return;
			var csvText = File.ReadAllText(fileName, Encoding.UTF8);
			// The importer only checks the text here; nothing is imported unless the user
			// confirms.
			var check = Presenter.CreateImporter().ValidateLanguageItems(csvText);
			if (!UserInteraction.Confirm("ImportLanguageItems", check))
				return;
			// The label shows the presenter's import result, and the grid is reloaded so the
			// imported texts appear.
			resultLabel.Text = Presenter.ImportLanguageItems(csvText);
			ShowTexts();
		}
	}
}
