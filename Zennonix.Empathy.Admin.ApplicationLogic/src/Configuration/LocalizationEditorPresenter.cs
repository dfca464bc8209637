using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Ninject.Core;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.SecurityClient;
using Zennonix.Empathy.WebService.ImportExport;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    /// <summary>
    /// Presenter for the global texts per locale and module, with CSV export and import; it is its
    /// own importer, so CreateImporter hands back this instance and the items its last check found.
    /// </summary>
    public class LocalizationEditorPresenter : PresenterBase<ILocalizationEditorView>, ILocalizationEditorPresenter, ILocalizationImporter
    {
        private static readonly string[] columns = { "Module", "Locale", "Name", "Value" };
        private List<LocaleItem> itemsForImport = new List<LocaleItem>();

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        /// <summary>
        /// Those who may see the texts may export them; read-only super users may not import.
        /// </summary>
        public bool CanExport
        {
            get { return CurrentAccess.IsSuperUser || CurrentAccess.HasTarget(SystemTarget.UserProfiles); }
        }

        public bool CanImport
        {
            get { return CanExport && !CurrentAccess.IsReadOnlySuperUser; }
        }

        public IEnumerable<LocaleDefinition> Locales { get; private set; }
        public LocaleDefinition CurrentLocale { get; set; }

        public IEnumerable<LocaleModule> Modules { get; private set; }
        public LocaleModule CurrentModule { get; set; }

        /// <summary>
        /// Loads the locales and modules of the global texts (tenant 0) and selects the first of each.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            Locales = ConfigurationService.GetListLocales(0).OrderBy(l => l, StringComparer.OrdinalIgnoreCase).Select(l => new LocaleDefinition { Name = l }).ToList();
            Modules = ConfigurationService.GetListModules().OrderBy(m => m, StringComparer.OrdinalIgnoreCase).Select(m => new LocaleModule { Name = m }).ToList();
            CurrentLocale = Locales.FirstOrDefault();
            CurrentModule = Modules.FirstOrDefault();
        }

        public IEnumerable<Localization> FetchLocalization()
        {
            if (CurrentLocale == null || CurrentModule == null)
            {
                return new Localization[0];
            }
            return ConfigurationService.GetLocalizations(new LocalizationQuery { Locale = CurrentLocale.Name, Module = CurrentModule.Name })
                .Select(i => new Localization { Locale = i.Locale, Module = i.Module, Name = i.Name, Value = i.Value })
                .OrderBy(l => l.Name).ToList();
        }

        public void Save(LocaleItem item)
        {
            ConfigurationService.SaveLocalization(item);
        }

        /// <summary>
        /// Every global text, with the columns Module, Locale, Name and Value.
        /// </summary>
        public string ExportLanguageItems()
        {
            var table = new DataTable("LanguageItems");
            foreach (var column in columns)
            {
                table.Columns.Add(column);
            }
            foreach (var item in ConfigurationService.GetLocalizations(new LocalizationQuery()))
            {
                table.Rows.Add(item.Module, item.Locale, item.Name, item.Value);
            }
            return DataTableConverter.ConvertToCsv(table, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Checks the CSV again and saves the rows that add or change a text.
        /// </summary>
        public string ImportLanguageItems(string csvText)
        {
            ValidateLanguageItems(csvText);
            foreach (var item in itemsForImport)
            {
                Save(item);
            }
            return string.Format(CultureInfo.InvariantCulture, "{0} texts imported.", itemsForImport.Count);
        }

        public ILocalizationImporter CreateImporter()
        {
            return this;
        }

        /// <summary>
        /// Reads CSV rows with the columns Module, Locale, Name and Value. Rows that add or change a
        /// text are kept for the import; the returned text lists the counts and every row skipped,
        /// or the reason the text cannot be read at all.
        /// </summary>
        public string ValidateLanguageItems(string csvText)
        {
            itemsForImport = new List<LocaleItem>();
            DataTable table;
            try
            {
                table = DataTableConverter.ConvertToDataTable(csvText);
            }
            catch (ArgumentException ex)
            {
                return ex.Message;
            }
            var missing = columns.Where(c => !table.Columns.Contains(c)).ToArray();
            if (missing.Length > 0)
            {
                return "Missing columns: " + string.Join(", ", missing);
            }

            var stored = ConfigurationService.GetLocalizations(new LocalizationQuery()).ToList();
            var report = new StringBuilder();
            int unchanged = 0;
            int row = 1;
            foreach (DataRow dataRow in table.Rows)
            {
                row++;
                var item = new LocaleItem
                {
                    Module = Convert.ToString(dataRow["Module"], CultureInfo.InvariantCulture),
                    Locale = Convert.ToString(dataRow["Locale"], CultureInfo.InvariantCulture),
                    Name = Convert.ToString(dataRow["Name"], CultureInfo.InvariantCulture),
                    Value = Convert.ToString(dataRow["Value"], CultureInfo.InvariantCulture),
                };
                if (string.IsNullOrEmpty(item.Module) || string.IsNullOrEmpty(item.Locale) || string.IsNullOrEmpty(item.Name))
                {
                    report.AppendFormat(CultureInfo.InvariantCulture, "Row {0}: module, locale and name are required\r\n", row);
                    continue;
                }
                if (!Modules.Any(m => m.Name == item.Module))
                {
                    report.AppendFormat(CultureInfo.InvariantCulture, "Row {0}: unknown module '{1}'\r\n", row, item.Module);
                    continue;
                }
                if (stored.Any(i => i.Module == item.Module && i.Locale == item.Locale && i.Name == item.Name && i.Value == item.Value))
                {
                    unchanged++;
                    continue;
                }
                itemsForImport.Add(item);
            }

            report.Insert(0, string.Format(CultureInfo.InvariantCulture, "{0} to import, {1} unchanged, {2} skipped\r\n",
                itemsForImport.Count, unchanged, table.Rows.Count - itemsForImport.Count - unchanged));
            return report.ToString();
        }
    }
}
