/*
 * Loads and saves the portal template of the currently selected tenant through the configuration
 * service, and builds the address of that tenant's portal page. Each call reads the tenant id from
 * the repository when it runs, so the results follow whichever tenant is selected at that moment.
 */
using Ninject.Core;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.Data;
using Zennonix.Empathy.Services;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class PortalEditorPresenter : PresenterBase<IPortalEditorView>, IPortalEditorPresenter
    {
        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        public string PortalUri
        {
            get
            {
                var template = TenantRepository.GetTenantBasedServerAddress();
                // The server address is used as a prefix and no separator is added. For tenant id
                // 7 the result ends in "portal.aspx?t=7".
                return template + "portal.aspx?t=" + TenantRepository.SelectedTenantId;
            }
        }

        public string LoadConfiguration()
        {
            return ConfigurationService.GetTemplate(TenantRepository.SelectedTenantId, Services.ConfigurationClient.TemplateType.Portal, 0);
        }

        public string SaveConfiguration(string xml)
        {
            return ConfigurationService.SaveTemplate(TenantRepository.SelectedTenantId, Services.ConfigurationClient.TemplateType.Portal, xml, 0);
        }
    }
}
