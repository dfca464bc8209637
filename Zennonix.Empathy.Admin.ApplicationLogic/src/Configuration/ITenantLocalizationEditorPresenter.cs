/*
 * Presenter for tenant localization. It lists locale and module names as strings and holds the
 * current locale with its items, an ItemsForImport IList and a NeedReload flag. It loads or adds
 * locales, finds one item by tenant, module, locale and key, returns default text with or without
 * an explicit locale, saves items and creates an ILocalizationImporter.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ITenantLocalizationEditorPresenter : Ninject.Framework.WinForms.IPresenter
    {
        IEnumerable<string> Locales { get; }
        IEnumerable<string> Modules { get; }
        IList<EmpathyTenantLocaleItem> ItemsForImport { get; }
        IEnumerable<EmpathyTenantLocaleItem> CurrentItems { get; }
        bool NeedReload { get; }
        string CurrentLocale {get;}

        void Initialize();
        void LoadLocale(string locale);
        void AddLocale(string localeName);
        EmpathyTenantLocaleItem FindItem(int tenantId, string module, string locale, string key);
        string GetDefaultText(string module, string key);
        string GetDefaultText(string locale, string module, string key);
        void SaveLocaleItem(EmpathyTenantLocaleItem item);

        ILocalizationImporter CreateImporter();
    }
}
