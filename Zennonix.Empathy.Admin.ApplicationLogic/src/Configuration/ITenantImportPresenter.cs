/*
 * Tenant import presenter. Initialize takes an import path string, and ImportPath is exposed
 * read-only. The presenter carries a source id and hash, a target id, a CreateNewHashes flag, and
 * a settable Abort flag alongside ThrowOnCancel. It has one Import method per tenant part, plus
 * SaveTenant and FinalizeImport. AvailableItems is read-only, while MediaToImport, of the same
 * TenantImportItem type, can be set.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Zennonix.Empathy.Admin.ApplicationLogic.Tools;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ITenantImportPresenter : Ninject.Framework.WinForms.IPresenter
    {
        bool Abort { get; set; }
        bool CreateNewHashes { get; set; }
        int SourceTenantId { get; set; }
        string SourceTenantHash { get; set; }
        int TargetTenantId { get; set; }
        string ImportPath { get; }
        Tenant ImportTenant { get; }
        TenantImportItem AvailableItems { get; }
        TenantImportItem MediaToImport { get; set; }
        IEnumerable<TenantParameter> LicenseTenantParameters { get; }
        List<string> InfoList { get; set; }
        string SaveExceptionResourceKey { get; set; }

        void Initialize(string importPath);
        void ThrowOnCancel();

        /// <summary>
        /// Unlike the other import steps, SaveTenant returns a bool.
        /// </summary>
        bool SaveTenant();
        void ImportTenantParameters();
        void FinalizeImport();
        void ImportGroups();
        void ImportUsers();
        void ImportPopUpRules();
        void ImportTemplates();
        void ImportEmailTemplates();
        void ImportModules();
        void ImportServers();
        void ImportRoles();
        void ImportTenantLocalization();
        void ImportRoutings();
        void ImportVideoIdent();
        void ImportTextBlocks();
        void ImportSocialMedia();
        void ImportChatTranscripts();
        void ImportStatistics();
        void ImportMediathek();
        void ImportSurveys();
    }
}
