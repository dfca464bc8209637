/*
 * Checks whether the selected tenant has particular modules installed by asking the configuration
 * service. Each public check loads the full module catalogue once and passes it to
 * TenantHasModule. TenantHasModule fetches the tenant's installed modules for one client type and
 * names them from that catalogue by module id. When no tenant is selected the checks return false
 * without querying tenant modules.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Admin.Data.Configuration;
    using Configuration;
    using Services;
    using ConfigurationClient = Services.ConfigurationClient;

    public class TenantModuleCheck
    {
        #region Static Methods

        /// <summary>
        /// Returns true only when both the Agent and the Patron client types carry a module named
        /// WebRTC. With no selected tenant both flags stay false.
        /// </summary>
        public static bool TenantHasWebRtcModules(ITenantRepository tenantRepository, IConfigurationService configurationService)
        {
            bool agentHasWebRtc = false;
            bool patronHasWebRtc = false;

            IEnumerable<ConfigurationClient.Module> modules = configurationService.GetModules(new ConfigurationClient.ModuleQuery());

            ITenant tenant = tenantRepository.SelectedTenant;
            if (tenant != null)
            {
                agentHasWebRtc = TenantHasModule(configurationService, tenant, ConfigurationClient.ClientType.Agent, "WebRTC", modules);
                patronHasWebRtc = TenantHasModule(configurationService, tenant, ConfigurationClient.ClientType.Patron, "WebRTC", modules);
            }

            if (agentHasWebRtc)
            {
                return patronHasWebRtc;
            }

            return false;
        }

        /// <summary>
        /// Only the Agent client type is checked, and the &amp;&amp; skips the tenant lookup when
        /// no tenant is selected.
        /// </summary>
        public static bool TenantHasMultiChatModule(ITenantRepository tenantRepository, IConfigurationService configurationService)
        {
            IEnumerable<ConfigurationClient.Module> modules = configurationService.GetModules(new ConfigurationClient.ModuleQuery());

            ITenant tenant = tenantRepository.SelectedTenant;
            return tenant != null && TenantHasModule(configurationService, tenant, ConfigurationClient.ClientType.Agent, "MultiChat", modules);
        }

        /// <summary>
        /// Returns true as soon as one installed module's name equals moduleName, ignoring case, so
        /// webrtc and WebRTC are equal. The names come from moduleList, looked up by ModuleId.
        /// </summary>
        private static bool TenantHasModule(
            IConfigurationService configurationService, ITenant tenant,
            ConfigurationClient.ClientType clientType, string moduleName,
            IEnumerable<ConfigurationClient.Module> moduleList)
        {
            bool moduleInstalled = false;

            // Load modules available at this tenant and clienttype
            ConfigurationClient.ModuleQuery moduleQuery = new ConfigurationClient.ModuleQuery
            {
                ClientType = clientType,
                TenantId = tenant.Id
            };

            // Select is deferred, so each tenant record is mapped only while the loop below runs,
            // and that loop's break stops further mapping.
            IEnumerable<ITenantModule> installedModules = configurationService.GetTenantModules(moduleQuery)
                .Select<ConfigurationClient.TenantModule, ITenantModule>(m =>
                {
                    // A ModuleId absent from moduleList leaves the name empty, and an empty name
                    // matches no non-empty moduleName.
                    string name = "";

                    foreach (ConfigurationClient.Module module in moduleList)
                    {
                        if (module.Id == m.ModuleId)
                        {
                            name = module.Name;
                            break;
                        }
                    }

                    EmpathyTenantModule result = new EmpathyTenantModule(m);
                    result.Name = name;
                    return result;
                });

            // Check if the module is available
            foreach (ITenantModule module in installedModules)
            {
                if (String.Compare(module.TenantModule.Name, moduleName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    moduleInstalled = true;
                    break;
                }
            }

            return moduleInstalled;
        }

        #endregion Static Methods
    }
}
