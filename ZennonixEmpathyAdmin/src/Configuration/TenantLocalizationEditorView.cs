/*
 * Edits the localized texts of the tenant selected in TenantRepository. Reload fills the modules
 * and locales from the presenter. Choosing a locale loads its items into the presenter, and the
 * module box narrows CurrentItems to the rows shown, each with its default text beside it. Saving
 * a text first looks in the loaded items, then asks the presenter, and otherwise creates a new
 * item for the selected tenant; the locale is then reloaded so the list shows the stored value.
 * Adding a locale and importing a CSV file also go through the presenter and refresh the lists.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin
{
	/// <summary>
	/// Part of the tenant editor: the texts of the selected tenant per locale and module, a text
	/// saved by key, new locales and the import of language items from a CSV file.
	/// </summary>
	public class TenantLocalizationEditorView : UserControl, ITenantLocalizationEditorView
	{
		private readonly Label tenantLabel;
		private readonly ComboBox localeBox;
		private readonly ComboBox moduleBox;
		private readonly ListView textList;
		private readonly TextBox keyBox;
		private readonly TextBox valueBox;
		private readonly Label defaultLabel;
		private readonly TextBox newLocaleBox;
		/// <summary>
		/// Set through Presenter, whose setter registers this view with it.
		/// </summary>
		private ITenantLocalizationEditorPresenter presenter;
		/// <summary>
		/// False until the first Reload, which always loads whatever NeedReload says.
		/// </summary>
		private bool initialized;

		public TenantLocalizationEditorView()
		{
			tenantLabel = new Label { Name = "textsTenantLabel", Dock = DockStyle.Top, Height = 22 };
			localeBox = new ComboBox { Name = "localeBox", DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
			localeBox.SelectedIndexChanged += OnLocaleSelected;
			moduleBox = new ComboBox { Name = "moduleBox", DropDownStyle = ComboBoxStyle.DropDownList, Width = 140 };
			// A module change only refilters the items already loaded; nothing is fetched again.
			moduleBox.SelectedIndexChanged += (sender, e) => ShowItems();
			newLocaleBox = new TextBox { Name = "newLocaleBox", Width = 60 };
			var chooser = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			chooser.Controls.AddRange(new Control[]
			{
				new Label { Text = "Locale:", AutoSize = true }, localeBox, new Label { Text = "Module:", AutoSize = true }, moduleBox,
				newLocaleBox, MediaViewLayout.Button("addLocaleButton", "Add locale", OnAddLocale), MediaViewLayout.Button("importTextsButton", "Import CSV…", OnImport),
			});

			textList = new ListView { Name = "textList", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
			textList.Columns.Add("Key", 160);
			textList.Columns.Add("Text", 220);
			textList.Columns.Add("Default", 220);
			textList.SelectedIndexChanged += OnTextSelected;

			keyBox = new TextBox { Name = "keyBox", Width = 140 };
			keyBox.TextChanged += (sender, e) => ShowDefault();
			valueBox = new TextBox { Name = "textValueBox", Width = 240 };
			defaultLabel = new Label { Name = "defaultLabel", AutoSize = true };
			var editor = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
			editor.Controls.AddRange(new Control[]
			{
				new Label { Text = "Key:", AutoSize = true }, keyBox, new Label { Text = "Text:", AutoSize = true }, valueBox,
				MediaViewLayout.Button("saveTextButton", "Save", OnSaveText), defaultLabel,
			});

			// Dock layout runs from the last added control to the first: tenantLabel goes on top,
			// chooser below it, editor at the bottom, and the Fill list, added first, takes the
			// space that is left.
			Controls.Add(textList);
			Controls.Add(editor);
			Controls.Add(chooser);
			Controls.Add(tenantLabel);
		}

		public ITenantLocalizationEditorPresenter Presenter
		{
			get { return presenter; }
			set
			{
				presenter = value;
				presenter.SetView(this);
			}
		}

		/// <summary>
		/// The presenter works on the tenant selected for all documents, read from here.
		/// </summary>
		public ITenantRepository TenantRepository { get; set; }

		public IUserInteraction UserInteraction { get; set; }

		event EventHandler IView.Shown
		{
			// The view's Shown event is mapped to the control's Load event.
			add { Load += value; }
			remove { Load -= value; }
		}

		/// <summary>
		/// Loads the texts again when the selected tenant changed since they were loaded.
		/// </summary>
		public void Reload()
		{
			if (initialized && !presenter.NeedReload)
			{
				return;
			}
			initialized = true;
			presenter.Initialize();
			// When no tenant is selected, the label shows "(none)".
			tenantLabel.Text = "Texts of the selected tenant: " + (TenantRepository.SelectedTenant != null ? TenantRepository.SelectedTenant.Name : "(none)");
			moduleBox.Items.Clear();
			moduleBox.Items.AddRange(presenter.Modules.Cast<object>().ToArray());
			// With no modules, index -1 leaves SelectedItem null, so ShowItems lists only the
			// items whose Module is null.
			moduleBox.SelectedIndex = moduleBox.Items.Count > 0 ? 0 : -1;
			ShowLocales();
		}

		private void ShowLocales()
		{
			localeBox.Items.Clear();
			localeBox.Items.AddRange(presenter.Locales.Cast<object>().ToArray());
			// Setting the selection fires OnLocaleSelected, which loads that locale and fills the
			// list; if CurrentLocale is not in Locales, nothing is selected and the text list is
			// not refreshed here.
			localeBox.SelectedItem = presenter.Locales.FirstOrDefault(l => l == presenter.CurrentLocale);
		}

		private void ShowItems()
		{
			textList.BeginUpdate();
			textList.Items.Clear();
			// Rows are sorted by key; the Default column is looked up with each item's own locale
			// and module.
			foreach (var item in presenter.CurrentItems.Where(i => i.Module == (string)moduleBox.SelectedItem).OrderBy(i => i.Name))
			{
				textList.Items.Add(new ListViewItem(new[] { item.Name, item.Value, presenter.GetDefaultText(item.Locale, item.Module, item.Name) }) { Tag = item });
			}
			textList.EndUpdate();
			ShowDefault();
		}

		private void ShowDefault()
		{
			var module = (string)moduleBox.SelectedItem;
			// The label stays empty until both a module and a key are present; it follows each
			// keystroke in keyBox.
			defaultLabel.Text = module == null || keyBox.Text.Length == 0 ? "" : "Default: " + presenter.GetDefaultText(presenter.CurrentLocale, module, keyBox.Text);
		}

		private void OnLocaleSelected(object sender, EventArgs e)
		{
			if (localeBox.SelectedItem != null)
			{
				presenter.LoadLocale((string)localeBox.SelectedItem);
				ShowItems();
			}
		}

		private void OnTextSelected(object sender, EventArgs e)
		{
			if (textList.SelectedItems.Count == 1)
			{
				// The Tag holds the item that ShowItems attached to the row.
				var item = (EmpathyTenantLocaleItem)textList.SelectedItems[0].Tag;
				keyBox.Text = item.Name;
				valueBox.Text = item.Value;
			}
		}

		private void OnSaveText(object sender, EventArgs e)
		{
			var module = (string)moduleBox.SelectedItem;
			if (module == null || keyBox.Text.Length == 0)
			{
				return;
			}
			var locale = presenter.CurrentLocale;
			// Lookup order is the loaded items of the current locale, then the presenter's
			// FindItem for the selected tenant, then a new item; an existing key is therefore
			// updated rather than added twice. The first lookup compares keys exactly, including
			// case.
			var item = presenter.CurrentItems.FirstOrDefault(i => i.Module == module && i.Name == keyBox.Text)
				?? presenter.FindItem(TenantRepository.SelectedTenantId, module, locale, keyBox.Text)
				?? new EmpathyTenantLocaleItem(new TenantLocaleItem { TenantId = TenantRepository.SelectedTenantId, Locale = locale, Module = module, Name = keyBox.Text });
			item.Value = valueBox.Text;
			presenter.SaveLocaleItem(item);
			// Reloading the locale before ShowItems makes the list show the value as the presenter
			// now holds it.
			presenter.LoadLocale(locale);
			ShowItems();
		}

		private void OnAddLocale(object sender, EventArgs e)
		{
			if (newLocaleBox.Text.Length > 0)
			{
				presenter.AddLocale(newLocaleBox.Text);
				ShowLocales();
				// Matched ignoring case, so the new locale is selected even when Locales holds it
				// in a different case; if nothing matches, no locale is selected.
				localeBox.SelectedItem = presenter.Locales.FirstOrDefault(l => string.Equals(l, newLocaleBox.Text, StringComparison.OrdinalIgnoreCase));
			}
		}

		/// <summary>
		/// Checks the rows of a CSV file (Module, Locale, Name, Value) and saves them once the user
		/// agrees to the report.
		/// </summary>
		private void OnImport(object sender, EventArgs e)
		{
			var fileName = UserInteraction.Load("LanguageItemsImport");
			if (fileName == null)
			{
				return;
			}
			// Validation fills presenter.ItemsForImport and returns the report text shown in the
			// confirmation; the file is read as UTF-8.
			var report = presenter.CreateImporter().ValidateLanguageItems(File.ReadAllText(fileName, Encoding.UTF8));
			// Nothing is saved when no row passed validation or when the user declines the report.
			if (presenter.ItemsForImport.Count > 0 && UserInteraction.Confirm("ImportLanguageItems", report))
			{
				foreach (var item in presenter.ItemsForImport)
				{
					presenter.SaveLocaleItem(item);
				}
				presenter.LoadLocale(presenter.CurrentLocale);
				ShowItems();
			}
		}
	}
}
