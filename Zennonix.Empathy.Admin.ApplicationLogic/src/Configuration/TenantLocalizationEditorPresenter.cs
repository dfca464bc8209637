/*
 * Edits a tenant's overrides of localized texts and imports them from CSV. Initialize fills the
 * locale and module lists, a cache of the tenant's overrides in all its locales, the English
 * overrides as the current items and the English default texts; LoadLocale then swaps the current
 * items for one locale. On save a text is compared with its default, and an override equal to its
 * default is removed rather than stored. The import path reads the tenant's overrides again,
 * matches CSV rows against that cache and collects changed rows in ItemsForImport. A tenant change
 * only raises NeedReload, so Initialize must be called again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.WebService.ImportExport;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class TenantLocalizationEditorPresenter : PresenterBase<ITenantLocalizationEditorView>, ITenantLocalizationEditorPresenter, ILocalizationImporter
    {
        private List<LocaleItem> englishItems = new List<LocaleItem>();
        /// <summary>
        /// Cache of the selected tenant's overrides over all its locales; FindItem searches only
        /// this list.
        /// </summary>
        private readonly List<EmpathyTenantLocaleItem> allItems = new List<EmpathyTenantLocaleItem>();

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public ILocalizationService LocalizationService { get; set; }

        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IUserInteraction UserInteraction { get; set; }

        [Inject]
        public IExceptionHandler ExceptionHandler { get; set; }

        public IEnumerable<string> Locales { get; private set; }
        public IEnumerable<string> Modules { get; private set; }
        public IList<EmpathyTenantLocaleItem> ItemsForImport { get; private set; }
        public IEnumerable<EmpathyTenantLocaleItem> CurrentItems { get; private set; }
        public bool NeedReload { get; private set; }
        public string CurrentLocale { get; private set; }

        public void Initialize()
        {
            var locales = new List<string>(ConfigurationService.GetListLocales(TenantRepository.SelectedTenantId));
            var modules = new List<string>(ConfigurationService.GetListModules());

            // load all items
            var items = ReadTenantItems(TenantRepository.SelectedTenantId, locales);

            NeedReload = false;

            // save in cache
            allItems.Clear();
            allItems.AddRange(items.Select(item => new EmpathyTenantLocaleItem(item)).ToList());

            // Only overrides whose locale is exactly "en" are shown first; the comparison is
            // case-sensitive, so "EN" is not included.
            var englishOverrides = items.Select(item => new EmpathyTenantLocaleItem(item)).Where(i => i.Locale == "en").ToList();

            locales.Sort((a, b) => String.Compare(a, b, StringComparison.OrdinalIgnoreCase));
            modules.Sort((a, b) => String.Compare(a, b, StringComparison.OrdinalIgnoreCase));

            Locales = locales;
            Modules = modules;
            CurrentItems = englishOverrides;
            englishItems = new List<LocaleItem>(ConfigurationService.GetLocalizations(new LocalizationQuery { Locale = "en" }));
            CurrentLocale = "en";
        }

        /// <summary>
        /// Makes one service call per locale and appends the results in locale order; an empty
        /// locale list yields an empty list.
        /// </summary>
        private List<TenantLocaleItem> ReadTenantItems(int tenantId, IEnumerable<string> locales)
        {
            var items = new List<TenantLocaleItem>();
            foreach (var locale in locales)
            {
                items.AddRange(ConfigurationService.GetTenantLocalizations(tenantId, new LocalizationQuery { Locale = locale }));
            }
            return items;
        }

        /// <summary>
        /// Replaces CurrentItems with one locale's overrides fetched from the service; the cache
        /// used by FindItem is left as it was.
        /// </summary>
        public void LoadLocale(string locale)
        {
            var temp = ConfigurationService.GetTenantLocalizations(TenantRepository.SelectedTenantId,
                new LocalizationQuery { Locale = locale });
            var items = temp.Select(item => new EmpathyTenantLocaleItem(item)).ToList();

            CurrentItems = items;
            CurrentLocale = locale;
        }


        /// <summary>
        /// Adds the locale to the in-memory list only; nothing is sent to the service here.
        /// Initialize must run first, since Locales is null before it and Any would throw.
        /// </summary>
        public void AddLocale(string localeName)
        {
            // maybe locale not loaded by filter
            if (Locales.Any(locale => String.Compare(locale, localeName, StringComparison.OrdinalIgnoreCase) == 0))
            {
                UserInteraction.Notify("LocalizationAlreadyExist");
                return;
            }

            // add the new locale to the sorted list
            var locales = new List<string>(Locales) {localeName};
            locales.Sort((a, b) => String.Compare(a, b, StringComparison.OrdinalIgnoreCase));

            Locales = locales;
        }

        
        /// <summary>
        /// Matching is exact and case-sensitive on tenant, module, locale and name; the first match
        /// or null is returned.
        /// </summary>
        public EmpathyTenantLocaleItem FindItem(int tenantId, string module, string locale, string key)
        {
            // Searches only the cache filled by Initialize (and read again by an import), so items
            // saved since then are not found until the next Initialize.
            return allItems.FirstOrDefault(item => item.TenantId == tenantId && item.Module == module && item.Locale == locale && item.Name == key);
        }

        /// <summary>
        /// Find default value: just select the English value.
        /// </summary>
        public string GetDefaultText(string module, string key)
        {
            // Linear search with exact, case-sensitive matching; returns null when no English text
            // exists, including before Initialize.
            foreach (var item in englishItems)
            {
                if (item.Module == module && item.Name == key) return item.Value;
            }
            return null;
        }


        /// <summary>
        /// Asks the service for the locale's defaults in one module and falls back to English: for
        /// "fr", a key with no French default returns the English value, and a key with neither
        /// returns null.
        /// </summary>
        public string GetDefaultText(string locale, string module, string key)
        {
            var items = ConfigurationService.GetLocalizations(new LocalizationQuery { Locale = locale, Module = module});
            foreach (var item in items)
            {
                if (item.Name == key) return item.Value;
            }

            return GetDefaultText(module, key);
        }

        /// <summary>
        /// An override equal to its default is deleted if already stored (Id not 0) and an unsaved
        /// one is simply dropped; e.g. setting a French override back to its French default removes
        /// it. A null value also counts as equal when no default exists at all.
        /// </summary>
        public void SaveLocaleItem(EmpathyTenantLocaleItem item)
        {
            var defval = GetDefaultText(item.Locale, item.Module, item.Name);

            if (item.Value == defval)
            {
                if (item.Id != 0)
                    ConfigurationService.DeleteTenantLocalization(item.LocaleItem);
                return;
            }

            ConfigurationService.SaveTenantLocalization(item.LocaleItem);
        }

        /// <summary>
        /// Only marks the presenter as stale; Initialize must be called to load the new tenant's
        /// data.
        /// </summary>
        [Subscribe("Tenant.Changed")]
        public void OnSelectedTenantChanged(object sender, EventArgs e)
        {
            NeedReload = true;
        }

        #region ILocalizationImporter method

        /// <summary>
        /// Returns the presenter itself, so the importer shares its cache, Modules and
        /// ItemsForImport.
        /// </summary>
        public ILocalizationImporter CreateImporter()
        {
            return this;
        }

        /// <summary>
        /// Reads CSV rows with the columns Module, Locale, Name and Value for the selected tenant.
        /// Rows that add or change a text become ItemsForImport; the returned text lists the
        /// counts and every row that was skipped.
        /// </summary>
        public string ValidateLanguageItems(string csvText)
        {
            // Reset on every call, so a failed validation leaves no items to import.
            ItemsForImport = new List<EmpathyTenantLocaleItem>();
            var report = new StringBuilder();

            DataTable table;
            try
            {
                table = DataTableConverter.ConvertToDataTable(csvText);
            }
            catch (ArgumentException ex)
            {
                return ex.Message;
            }

            var columns = new[] { "Module", "Locale", "Name", "Value" };
            var missing = columns.Where(c => !table.Columns.Contains(c)).ToArray();
            if (missing.Length > 0)
            {
                return "Missing columns: " + string.Join(", ", missing);
            }

            var tenantId = TenantRepository.SelectedTenantId;
            // The tenant's texts are read again, so texts saved since Initialize are found.
            allItems.Clear();
            allItems.AddRange(ReadTenantItems(tenantId, ConfigurationService.GetListLocales(tenantId)).Select(item => new EmpathyTenantLocaleItem(item)));
            int unchanged = 0;
            // Counting starts at 1 and is raised before each row, so the first data row is
            // reported as row 2.
            int row = 1;
            foreach (DataRow dataRow in table.Rows)
            {
                row++;
                // Convert.ToString turns a DBNull cell into an empty string, so blank cells fail
                // the next check.
                var module = Convert.ToString(dataRow["Module"], CultureInfo.InvariantCulture);
                var locale = Convert.ToString(dataRow["Locale"], CultureInfo.InvariantCulture);
                var key = Convert.ToString(dataRow["Name"], CultureInfo.InvariantCulture);
                var value = Convert.ToString(dataRow["Value"], CultureInfo.InvariantCulture);

                if (string.IsNullOrEmpty(module) || string.IsNullOrEmpty(locale) || string.IsNullOrEmpty(key))
                {
                    report.AppendFormat(CultureInfo.InvariantCulture, "Row {0}: module, locale and name are required\r\n", row);
                    continue;
                }
                // Before Initialize, Modules is null and the module check is skipped; locales are
                // not checked against Locales at all.
                if (Modules != null && !Modules.Contains(module))
                {
                    report.AppendFormat(CultureInfo.InvariantCulture, "Row {0}: unknown module '{1}'\r\n", row, module);
                    continue;
                }

                // A found item is the cached object and its Value is changed in place, so a later
                // row with the same key and value counts as unchanged; two rows for a key the
                // tenant lacks each add a new item.
                var item = FindItem(tenantId, module, locale, key);
                if (item == null)
                {
                    item = new EmpathyTenantLocaleItem(new TenantLocaleItem { TenantId = tenantId, Locale = locale, Module = module, Name = key, Value = value });
                }
                else if (item.Value == value)
                {
                    unchanged++;
                    continue;
                }
                else
                {
                    item.Value = value;
                }
                ItemsForImport.Add(item);
            }

            // Skipped is derived: 10 rows with 6 to import and 3 unchanged give 1 skipped.
            // Inserting at 0 puts this summary above the per-row messages.
            report.Insert(0, string.Format(CultureInfo.InvariantCulture, "{0} to import, {1} unchanged, {2} skipped\r\n",
                ItemsForImport.Count, unchanged, table.Rows.Count - ItemsForImport.Count - unchanged));
            return report.ToString();
        }

        #endregion
    }
}
