/*
 * Presenter behind the tenant copy wizard. SourceTenant uses the service Tenant type through the
 * alias above, and TargetTenant is an ITenant; each also has an int id property. Parameters,
 * templates, modules, servers, e-mail templates, popup rules, groups, roles, localization,
 * routings, video ident and mediathek each have a Copy method and an Export method that takes a
 * path. The tenant itself, users, chat transcripts, surveys, statistics, text blocks and social
 * media have only Export methods. InfoList is a settable list of strings.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.MediaClient;
using Tenant = Zennonix.Empathy.Services.ConfigurationClient.Tenant;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ITenantCopyWizardPresenter : Ninject.Framework.WinForms.IPresenter
    {
        IMediaService MediaService { get; }

        int SourceTenantId { get; set; }
        int TargetTenantId { get; set; }
        Tenant SourceTenant { get; set; }
        ITenant TargetTenant { get; set; }
        string SaveExceptionResourceKey { get; set; }

        List<string> InfoList { get; set; }

        void SaveTenant(ITenant tenant);
        void LoadLicenseTenantParameters();
        TenantParameter FindLicenseTenantParameters(string key);
        void SaveLicenseTenantParameters(TenantParameter parameter);
        void CopyTenantParameter();
        void FinishTenantCopy();
        void ExportTenant(string exportPath);
        void ExportTenantParameters(string exportPath);
        void CopyTemplates(bool copyGroupTemplates);
        void ExportTemplates(string exportPath);
        void CopyModules();
        void ExportModules(string exportPath);
        void CopyServers();
        void ExportServers(string exportPath);
        void CopyEmailTemplates();
        void ExportEmailTemplates(string exportPath);
        void CopyPopUpRules();
        void ExportPopUpRules(string exportPath);
        void CopyGroups();
        void ExportUsers(string exportPath);
        /// <summary>
        /// Takes an exportUsers flag in addition to the separate ExportUsers method.
        /// </summary>
        void ExportGroups(string exportPath, bool exportUsers);
        void CopyRoles();
        void ExportRoles(string exportPath);
        void CopyTenantLocalization();
        void ExportTenantLocalization(string exportPath);
        void CopyRoutings();
        void ExportRoutings(string exportPath);
        void CopyVideoIdent();
        void ExportVideoIdent(string exportPath);
        /// <summary>
        /// Returns a bool and takes a tenant name string rather than an id.
        /// </summary>
        bool CreateUser(string tenantName);
        /// <summary>
        /// The copy and export methods for the mediathek both take an IList of int named
        /// categoriesToExport.
        /// </summary>
        void CopyMediathek(IList<int> categoriesToExport);
        void ExportMediathek(string exportPath, IList<int> categoriesToExport);
        void ExportChatTranscripts(string exportPath);
        void ExportSurveys(string exportPath);
        void ExportStatistics(string exportPath);
        void ExportTextBlocks(string exportPath);
        void ExportSocialMedia(string exportPath);
    }
}
