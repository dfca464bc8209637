/*
 * Tenant repository contract. It lists all tenants, gets one by id or finds them by name text, and
 * creates, saves and deletes tenants. It holds a selected tenant and its id, set through
 * SelectTenant with a notifyBackend flag, and exposes a TenantsChanged event.
 */
using System;
using System.Collections.Generic;

using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ITenantRepository
    {
        IEnumerable<ITenant> AllTenants { get; }
        ITenant SelectedTenant { get; }
        int SelectedTenantId { get; }

        event EventHandler<NotificationEventArgs> TenantsChanged;

        void SelectTenant(ITenant tenant, bool notifyBackend);
        ITenant Create();
        ITenant Get(int tenantId);
        IEnumerable<ITenant> Find(string nameContains);
        void Save(ITenant tenant);
        void Delete(ITenant tenant);
        bool HasFeatureLicense(LicenseType type);
        string GetTenantBasedServerAddress();
    }
}
