using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Core;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    /// <summary>
    /// Presenter for the tenant list: filters the tenants, creates, saves and deletes the current
    /// one and assigns the modules of module wizard presets to it.
    /// </summary>
    public class TenantEditorPresenter : PresenterBase<ITenantEditorView>, ITenantEditorPresenter
    {
        private List<ITenant> tenants = new List<ITenant>();
        private string filter = "";

        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public IUserInteraction UserInteraction { get; set; }

        /// <summary>
        /// The repository's event: raised on the server's tenant notifications.
        /// </summary>
        public event EventHandler<NotificationEventArgs> TenantsChanged
        {
            add { TenantRepository.TenantsChanged += value; }
            remove { TenantRepository.TenantsChanged -= value; }
        }

        public IEnumerable<ITenant> Tenants
        {
            get { return tenants; }
        }

        public ITenant CurrentTenant { get; set; }

        [Inject]
        public void Initialize()
        {
            ReloadTenants("");
        }

        /// <summary>
        /// Loads the tenants whose name contains the filter, sorted by name; the filter is kept
        /// for the reloads after a save or delete.
        /// </summary>
        public void ReloadTenants(string filter)
        {
            this.filter = filter ?? "";
            tenants = TenantRepository.Find(this.filter).OrderBy(t => t.Name).ToList();
        }

        /// <summary>
        /// A new, unsaved tenant becomes the current one; it reaches the server with SaveTenant.
        /// </summary>
        public ITenant CreateTenant()
        {
            CurrentTenant = TenantRepository.Create();
            return CurrentTenant;
        }

        /// <summary>
        /// Saves the current tenant unless another tenant has its name; afterwards the current
        /// tenant is the one in the reloaded list.
        /// </summary>
        public void SaveTenant()
        {
            var tenant = CurrentTenant;
            if (tenant == null || !tenant.IsModified)
            {
                return;
            }
            if (ConfigurationService.GetTenants(new TenantQuery { NameEquals = tenant.Name }).Any(t => t.Id != tenant.Id))
            {
                UserInteraction.Notify("TenantNameExists", tenant.Name);
                return;
            }
            TenantRepository.Save(tenant);
            ReloadTenants(filter);
            CurrentTenant = tenants.FirstOrDefault(t => t.Id == tenant.Id) ?? tenant;
        }

        /// <summary>
        /// After the user confirms, the tenant is marked deleted and then removed on the server
        /// (the repository's two steps); a tenant never saved is only dropped.
        /// </summary>
        public void DeleteTenant()
        {
            var tenant = CurrentTenant;
            if (tenant == null || !UserInteraction.Confirm("DeleteTenant", tenant.Name))
            {
                return;
            }
            if (tenant.Id != 0)
            {
                TenantRepository.Delete(tenant);
                TenantRepository.Delete(tenant);
            }
            CurrentTenant = null;
            ReloadTenants(filter);
        }

        /// <summary>
        /// Assigns every catalogue module a preset names to the current tenant for the preset's
        /// client type, leaving assigned ones alone; names missing from the catalogue are
        /// reported.
        /// </summary>
        public void UpdateTenantModules(IEnumerable<ModuleBlock> moduleBlocks)
        {
            if (CurrentTenant == null || CurrentTenant.Id == 0)
            {
                return;
            }
            var catalogue = ConfigurationService.GetModules(new ModuleQuery()).ToList();
            var missing = new List<string>();
            foreach (var block in moduleBlocks)
            {
                var assigned = ConfigurationService.GetTenantModules(new ModuleQuery { TenantId = CurrentTenant.Id, ClientType = block.ClientType }).ToList();
                foreach (var name in block.Modules ?? new string[0])
                {
                    var module = catalogue.FirstOrDefault(m => m.Name == name);
                    if (module == null)
                    {
                        missing.Add(name);
                    }
                    else if (!assigned.Any(m => m.ModuleId == module.Id))
                    {
                        var tenantModule = new TenantModule { TenantId = CurrentTenant.Id, ClientType = block.ClientType, ModuleId = module.Id, Name = module.Name, LogLevel = 5, Load = true };
                        ConfigurationService.SaveTenantModule(tenantModule);
                        assigned.Add(tenantModule);
                    }
                }
            }
            if (missing.Count > 0)
            {
                UserInteraction.Notify("ModulesMissing", string.Join(", ", missing.Distinct()));
            }
        }
    }
}
