/*
 * Tenant editor presenter. It exposes the current access and the tenant repository, a settable
 * CurrentTenant from Tenants, filtered reload, create, save and delete, and a TenantsChanged
 * event. UpdateTenantModules takes ModuleBlock values, the same type that IModuleWizardView
 * exposes.
 */
using System;
using System.Collections.Generic;

using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ITenantEditorPresenter : Ninject.Framework.WinForms.IPresenter
    {
        ICurrentAccess CurrentAccess { get; }

        event EventHandler<NotificationEventArgs> TenantsChanged;


        ITenantRepository TenantRepository { get; }


        IEnumerable<ITenant> Tenants { get; }

        ITenant CurrentTenant { get; set; }

        void ReloadTenants(string filter);
        ITenant CreateTenant();
        void DeleteTenant();
        void SaveTenant();

        void UpdateTenantModules(IEnumerable<ModuleBlock> moduleBlocks);
    }
}
