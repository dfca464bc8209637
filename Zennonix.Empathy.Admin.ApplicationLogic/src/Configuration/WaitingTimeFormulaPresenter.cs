/*
 * Edits the waiting-time formula templates of the selected tenant, both the tenant-wide one and
 * one for each group. ReloadFormulaTemplates caches the tenant-wide text, the group-specific
 * templates and the stored template rows; it runs on injection and on every Tenant.Changed
 * message. GetTemplate, SaveTemplate and ResetTemplate go straight to the configuration service
 * and do not refresh that cache.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ninject.Core;
    using Ninject.Extensions.MessageBroker;
    using Ninject.Framework.WinForms;
    using Zennonix.Empathy.Admin.Data.Configuration;
    using Zennonix.Empathy.Services;
    using Zennonix.Empathy.Services.ConfigurationClient;
    
    public class WaitingTimeFormulaPresenter : PresenterBase<IWaitingTimeFormulaView>, IWaitingTimeFormulaPresenter
    {
        private string formulaTemplate;
        private List<TenantGroupspecificTemplate> formulaGroupSpecificTemplates;
        /// <summary>
        /// This is null when no tenant is selected, and IsDefaultTemplate treats that as default.
        /// </summary>
        private IEnumerable<TenantTemplate> dbTemplates;

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public IGroupRepository GroupRepository { get; set; }

        public IEnumerable<IGroup> Groups
        {
            // This is queried again on every read and sorted by group name.
            get { return GroupRepository.FindByTenantId(TenantRepository.SelectedTenantId).OrderBy(g => g.Name); }
        }

        public string FormulaTemplate
        {
            get { return formulaTemplate; }
        }

        public IEnumerable<TenantGroupspecificTemplate> FormulaGroupSpecificTemplates
        {
            get { return formulaGroupSpecificTemplates; }
        }

        public string CurrentTemplate { get; set; }
        public int CurrentGroupId { get; set; }

        #region Public Methods

        [Inject]
        public void Initialize()
        {
            ReloadFormulaTemplates();
        }

        [Subscribe("Tenant.Changed", Thread = DeliveryThread.UI)]
        public void OnTenantChanged(object sender, EventArgs e)
        {
            ReloadFormulaTemplates();
        }

        public void ReloadFormulaTemplates()
        {
            // Group id 0 asks for the tenant-wide formula rather than one for a group.
            formulaTemplate = ConfigurationService.GetTemplate(TenantRepository.SelectedTenantId, TemplateType.IEWaitingTimeFormula, 0);
            // All group-specific templates are fetched, and only the waiting-time formula ones are
            // kept.
            IEnumerable<TenantGroupspecificTemplate> formulaListOfGroupSpecificTemplates = ConfigurationService.GetAllGroupspecificTemplates(TenantRepository.SelectedTenantId).Where(x => x.TemplateType == TemplateType.IEWaitingTimeFormula);
            formulaGroupSpecificTemplates = new List<TenantGroupspecificTemplate>();
            if (formulaListOfGroupSpecificTemplates.Any())
            {
                formulaGroupSpecificTemplates.AddRange(formulaListOfGroupSpecificTemplates);
            }
            dbTemplates = TenantRepository.SelectedTenantId != 0 ? ConfigurationService.GetAllDbTemplates(TenantRepository.SelectedTenantId) : null;
        }

        public string GetTemplate(int groupId)
        {
            return ConfigurationService.GetTemplate(TenantRepository.SelectedTenantId, TemplateType.IEWaitingTimeFormula, groupId);
        }

        /// <summary>
        /// Returns true unless a stored waiting-time formula row exists for group 0; for example, a
        /// tenant whose rows hold only a group 7 formula still counts as default.
        /// </summary>
        public bool IsDefaultTemplate()
        {
            return dbTemplates != null ? !dbTemplates.Any(t => t.TemplateType == TemplateType.IEWaitingTimeFormula && t.GroupId == 0) : true;
        }

        public void SaveTemplate(string template, int groupId)
        {
            // The cached FormulaTemplate, dbTemplates and group list stay as they were until
            // ReloadFormulaTemplates runs again.
            ConfigurationService.SaveTemplate(TenantRepository.SelectedTenantId, TemplateType.IEWaitingTimeFormula, template, groupId);
        }

        public void ResetTemplate(int groupId)
        {
            ConfigurationService.ResetTemplate(TenantRepository.SelectedTenantId, TemplateType.IEWaitingTimeFormula, groupId);
        }

        public bool ExistsGroupspecificTemplate(int groupId)
        {
            // This checks the cached list, so a template saved since the last reload is not seen.
            return FormulaGroupSpecificTemplates.Any(x => x.GroupId == groupId);
        }
        #endregion Public Methods
    }
}
