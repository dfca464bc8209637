/*
 * Caches tenants from the configuration service in a dictionary keyed by id and guarded by one
 * lock, and tracks the selected tenant. Get loads a single tenant on a cache miss, while Find
 * queries by name and refreshes or adds cached entries through UpdateOrCreateTenant; an unfiltered
 * Find marks the whole set as loaded so AllTenants can read from the cache. Broker notifications
 * about tenant updates, additions or removals clear that mark and raise TenantsChanged, and a
 * server restart sends the current selection to the backend again. Selecting a tenant drops the
 * cached tenant parameters, which GetTenantBasedServerAddress reloads at most every five minutes
 * to apply a domain override.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;

#endregion

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class TenantRepository : ITenantRepository
    {
        /// <summary>
        /// Filter value whose use in Find is the only way allTenantsLoaded becomes true.
        /// </summary>
        private const string unfiltered = "";
        private readonly object syncRoot = new object();

        /// <summary>
        /// Existing entries are updated in place rather than replaced, so an ITenant already handed
        /// out reflects later loads.
        /// </summary>
        private readonly Dictionary<int, ITenant>
            tenants =
                new Dictionary
                    <int, ITenant>();

        private readonly IConfigurationService service;
        private bool allTenantsLoaded;

        private List<Services.ConfigurationClient.TenantParameter> currentTenantParameters;

        /// <summary>
        /// Starts an hour back, so the first five-minute check already counts as expired.
        /// </summary>
        private DateTime lastTenantParameterRefresh = DateTime.UtcNow.AddHours(-1);

        /// <summary>
        /// The constructor's service is used everywhere except GetTenantBasedServerAddress, which
        /// reads the injected ConfigurationService property.
        /// </summary>
        public TenantRepository(IConfigurationService configurationService)
        {
            this.service = configurationService;
        }

        [Inject]
        public ISystemService SystemService { get; set; }

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        public IEnumerable<ITenant> AllTenants
        {
            get
            {
                var results = new List<ITenant>();
                lock (this.syncRoot)
                {
                    if (!this.allTenantsLoaded)
                    {
                        // Find takes syncRoot again; C# locks are reentrant on the same thread, so
                        // this does not deadlock, but the service call then runs while the lock is
                        // held.
                        this.Find(unfiltered);
                    }
                    foreach (var tenant in this.tenants.Values)
                    {
                        // Get can cache a tenant built from only an Id; nameless entries are left
                        // out here but stay cached.
                        if (tenant.Name != null)
                        {
                            results.Add(tenant);
                        }
                    }
                }
                return results;
            }
        }

        public ITenant SelectedTenant { get; private set; }

        public int SelectedTenantId { get { return (this.SelectedTenant != null) ? this.SelectedTenant.Id : 0; } }

        [Publish("Tenant.Changed")]
        public event EventHandler SelectedTenantChanged;

        public event EventHandler<NotificationEventArgs> TenantsChanged;

        public void SelectTenant(ITenant tenant, bool notifyBackend)
        {
            this.SelectedTenant = tenant;
            // Cleared so the next address lookup fetches parameters for the newly selected tenant.
            this.currentTenantParameters = null;

            if (notifyBackend)
            {
                // tenant must be non-null here, because its Id is read.
                this.service.SelectTenant(tenant.Id);
            }

            var handler = this.SelectedTenantChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public ITenant Create()
        {
            // The new tenant is neither cached nor sent to the service until the caller saves it.
            EmpathyTenant tenant = new EmpathyTenant(new Services.ConfigurationClient.Tenant())
            {
                Name = "New tenant",
                State = Services.ConfigurationClient.ObjectState.Insert,
                Hash = Guid.NewGuid().ToString()
            };
            return tenant;
        }

        public ITenant Get(int tenantId)
        {
            lock (this.syncRoot)
            {
                ITenant tenant;
                if (!this.tenants.TryGetValue(tenantId, out tenant))
                {
                    var query = new Services.ConfigurationClient.TenantQuery {Id = tenantId};
                    // When the service finds nothing, a placeholder holding just the Id is cached,
                    // so later Gets for that id do not query again.
                    var dbTenant = this.service.GetTenants(query).FirstOrDefault() ??
                                   new Services.ConfigurationClient.Tenant {Id = tenantId};

                    tenant = new EmpathyTenant(dbTenant);
                    this.tenants[tenantId] = tenant;
                }
                return tenant;
            }
        }

        public IEnumerable<ITenant> Find(string nameContains)
        {
            var query = new Services.ConfigurationClient.TenantQuery {NameContains = nameContains};
            // The service is queried before taking the lock, and a null result counts as empty.
            var dbTenants = this.service.GetTenants(query) ?? new Services.ConfigurationClient.Tenant[0];
            var result = new List<ITenant>();

            lock (this.syncRoot)
            {
                foreach (var dbTenant in dbTenants)
                {
                    var tenant = this.UpdateOrCreateTenant(dbTenant);
                    result.Add(tenant);
                }

                // A filtered call such as Find("abc") returns only a subset, so it leaves the flag
                // unchanged.
                if (!this.allTenantsLoaded && nameContains == unfiltered)
                {
                    this.allTenantsLoaded = true;
                }
            }

            return result;
        }

        private ITenant UpdateOrCreateTenant(Services.ConfigurationClient.Tenant dbTenant)
        {
            ITenant tenant;
            // Callers must hold syncRoot; the cast holds because only EmpathyTenant instances are
            // ever stored.
            if (this.tenants.TryGetValue(dbTenant.Id, out tenant))
            {
                ((EmpathyTenant) tenant).UpdateTenant(dbTenant);
            }
            else
            {
                tenant = new EmpathyTenant(dbTenant);
                this.tenants[dbTenant.Id] = tenant;
            }

            return tenant;
        }

        public void Save(ITenant tenant)
        {
            EmpathyTenant empathyTenant = (EmpathyTenant) tenant;
            if (empathyTenant.IsModified)
            {
                // If SaveTenant throws, IsModified stays set and a later Save retries.
                this.service.SaveTenant(empathyTenant.Tenant);
                empathyTenant.IsModified = false;
            }
        }

        public void Delete(ITenant tenant)
        {
            // Deleting takes two steps: the first call marks the tenant Delete and passes it to
            // Save; a call on a tenant already marked Delete removes it at the service and evicts
            // it from the cache.
            if (tenant.State == Services.ConfigurationClient.ObjectState.Delete)
            {
                var empathyTenant = (EmpathyTenant) tenant;
                this.service.DeleteTenant(empathyTenant.Tenant);
                empathyTenant.IsModified = false;
                lock (this.syncRoot)
                {
                    this.tenants.Remove(tenant.Id);
                }
            }
            else
            {
                tenant.State = Services.ConfigurationClient.ObjectState.Delete;
                this.Save(tenant);
            }
        }

        public bool HasFeatureLicense(LicenseType type)
        {
            // With no selection this asks Get for id 0.
            var tenant = this.Get(this.SelectedTenantId);
            var featureLicenses = this.service.GetTenantParameters(tenant.Id);
            try
            {
                // Single throws when no parameter or several match; the catch turns that into
                // false. For example, a type named Foo with parameters Foo and FooBar matches
                // twice and yields false. Exceptions from GetTenantParameters above are not
                // caught.
                var featureLicense = featureLicenses.Single(entry => entry.Name.StartsWith(type.ToString()));
                var licenseInfo = new FeatureLicenseObject(featureLicense.Value, type.ToString(), tenant);
                var now = DateTime.UtcNow;
                // On servers at or above this version, the license is checked against the tenant's
                // local time instead of UTC.
                if (SystemService.IsMinServerVersion("2.12"))
                {
                    now = service.AdjustToTenantTime(this.SelectedTenantId, DateTime.UtcNow);
                }

                if (licenseInfo.Validate(now))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        [Subscribe("Configuration.TenantUpdate")]
        [Subscribe("Configuration.TenantAdded")]
        [Subscribe("Configuration.TenantRemoved")]
        public void OnTenantAdded(object sender, NotificationEventArgs e)
        {
            lock (this.syncRoot)
            {
                // Cached entries are kept; the next AllTenants call simply reruns the unfiltered
                // Find to pick up the change.
                this.allTenantsLoaded = false;
            }
            this.OnTenantsChanged(e);
        }

        [Subscribe("Configuration.SystemServerRestart")]
        public void ServerRestarted(object sender, NotificationEventArgs e)
        {
            var selected = this.SelectedTenant;
            if (selected != null)
            {
                // Reselecting also clears the cached parameters and raises SelectedTenantChanged.
                this.SelectTenant(selected, true);
            }
        }

        private void OnTenantsChanged(NotificationEventArgs e)
        {
            var handler = this.TenantsChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public string GetTenantBasedServerAddress()
        {
            var baseAddress = ServiceConfiguration.CurrentBaseAddress;

            if (this.SelectedTenant != null)
            {
                // For example, after a refresh at 10:00, a call at 10:04 reuses the list and a
                // call at 10:06 fetches again.
                if (this.currentTenantParameters == null ||
                    this.lastTenantParameterRefresh.AddMinutes(5) < DateTime.UtcNow)
                {
                    this.currentTenantParameters =
                        this.ConfigurationService.GetTenantParameters(this.SelectedTenantId).ToList();
                    this.lastTenantParameterRefresh = DateTime.UtcNow;
                }

                // The name must match exactly, using an ordinal, case-sensitive comparison.
                var domainOverride =
                    this.currentTenantParameters.FirstOrDefault(p => p.Name.Equals("DomainOverride"));

                if (domainOverride != null && !string.IsNullOrEmpty(domainOverride.Value))
                {
                    var uri = new Uri(baseAddress);
                    var uriBuilder = new UriBuilder(uri) {Host = domainOverride.Value};
                    baseAddress = uriBuilder.Uri.ToString();
                }
            }

            return baseAddress;
        }
    }
}
