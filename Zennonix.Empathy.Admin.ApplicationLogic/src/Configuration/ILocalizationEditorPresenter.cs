/*
 * Localization editor presenter and a separate importer contract. The presenter exposes locales
 * and modules, each with a settable current selection, saves single items, and exports or imports
 * language items as strings. CreateImporter returns an ILocalizationImporter, whose one method
 * takes CSV text and returns a string.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ILocalizationEditorPresenter : Ninject.Framework.WinForms.IPresenter
    {
        bool CanImport { get; }
        bool CanExport { get; }

        IEnumerable<LocaleDefinition> Locales { get; }
        LocaleDefinition CurrentLocale { get; set; }

        IEnumerable<LocaleModule> Modules { get; }
        LocaleModule CurrentModule { get; set; }

        void Save(LocaleItem item);

        IEnumerable<Localization> FetchLocalization();

        string ExportLanguageItems();

        string ImportLanguageItems(string csvText);

        ILocalizationImporter CreateImporter();
    }

    public interface ILocalizationImporter
    {
        string ValidateLanguageItems(string csvText);
    }
}
