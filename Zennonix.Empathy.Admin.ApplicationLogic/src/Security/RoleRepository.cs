/*
 * Caches roles from the security service by id and returns the same EmpathyRole object for an id,
 * so later refreshes update it in place. A flag records whether an unfiltered query has filled the
 * cache, which lets AllRoles skip repeated full loads; a tenant change clears both the flag and
 * the cache. Message broker subscriptions keep the cache in step with roles that are added,
 * updated or removed and raise RolesChanged. All cache access happens under one lock, while
 * service queries in Find, FindByTenantId and OnRoleUpdated run before the lock is taken.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data;
using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    public class RoleRepository : IRoleRepository
    {
        /// <summary>
        /// Only a Find called with exactly this value marks the cache as fully loaded.
        /// </summary>
        private const string unfiltered = "";

        private readonly object syncRoot = new object();

        private readonly Dictionary<int, IRole> roles = new Dictionary<int, IRole>();

        private readonly ISecurityService service;

        private readonly ISecurityObjectRepository repository;

        private readonly ITenantRepository tenants;

        /// <summary>
        /// Read and written only under syncRoot.
        /// </summary>
        private bool allRolesLoaded;

        public RoleRepository(ISecurityService securityService, ISecurityObjectRepository objectRepository,
            ITenantRepository tenantRepository)
        {
            service = securityService;
            repository = objectRepository;
            tenants = tenantRepository;
        }

        /// <summary>
        /// Returns a new list, so callers can enumerate it while the cache changes. Roles whose
        /// Name is null are left out.
        /// </summary>
        public IEnumerable<IRole> AllRoles
        {
            get
            {
                var filteredRoles = new List<IRole>();
                lock (syncRoot)
                {
                    if (!allRolesLoaded)
                    {
                        // Find takes syncRoot again. Monitor locks are reentrant, so this does not
                        // deadlock on the same thread.
                        Find(unfiltered);
                    }
                    foreach (var role in roles.Values)
                    {
                        if (role.Name != null) 
                        {
                            filteredRoles.Add(role);
                        }
                    }
                }
                return filteredRoles;
            }
        }

        public event System.EventHandler<NotificationEventArgs> RolesChanged;

        /// <summary>
        /// The new role is not cached. It enters the cache only through a later Find, Get or
        /// RoleAdded notification.
        /// </summary>
        public IRole Create()
        {
            var role = new EmpathyRole(repository, new Services.SecurityClient.Role());
            role.TenantId = tenants.SelectedTenantId;
            role.Name = string.Empty;
            return role;
        }

        public IRole Create(int tenantId)
        {
            var role = new EmpathyRole(repository, new Services.SecurityClient.Role());
            role.TenantId = tenantId;
            role.Name = string.Empty;
            return role;
        }

        public IRole Get(int roleId)
        {
            // Id 0 returns null without asking the service.
            if (roleId == 0)
            {
                return null;
            }

            IRole role;
            lock (syncRoot)
            {
                if (!roles.TryGetValue(roleId, out role))
                {
                    var query = new Services.SecurityClient.RoleQuery {Id = roleId};
                    // When the service returns nothing, a placeholder holding only the id is
                    // cached. Later Gets return that placeholder without a query until a tenant
                    // change or a notification replaces it.
                    var dbRole = service.GetRoles(query).FirstOrDefault() ?? new Services.SecurityClient.Role{Id = roleId};
                    role = new EmpathyRole(repository, dbRole);
                    roles[roleId] = role;
                }
            }
            return role;
        }

        /// <summary>
        /// Refreshes or adds each returned role but never removes cached roles the query did not
        /// return.
        /// </summary>
        public IEnumerable<IRole> Find(string nameContains)
        {
            var query = new Services.SecurityClient.RoleQuery {NameContains = nameContains};
            var dbRoles = service.GetRoles(query);
            var list = new List<IRole>();
            lock (syncRoot)
            {
                foreach (var dbRole in dbRoles)
                {
                    var role = UpdateOrCreateRole(dbRole);
                    list.Add(role);
                }
                if (!allRolesLoaded && nameContains == unfiltered)
                {
                    allRolesLoaded = true;
                }
            }
            return list;
        }

        /// <summary>
        /// Does not set allRolesLoaded, even though the name filter is empty, because the results
        /// are limited to one tenant.
        /// </summary>
        public IEnumerable<IRole> FindByTenantId(int tenantId)
        {
            var query = new Services.SecurityClient.RoleQuery {NameContains = string.Empty, TenantIdEquals = tenantId};
            var dbRoles = service.GetRoles(query);
            var list = new List<IRole>();
            lock (syncRoot)
            {
                foreach (var dbRole in dbRoles)
                {
                    var role = UpdateOrCreateRole(dbRole);
                    list.Add(role);
                }
            }
            return list;
        }

        /// <summary>
        /// Callers must hold syncRoot. Updating the existing object keeps references that views
        /// already hold current.
        /// </summary>
        private IRole UpdateOrCreateRole(Services.SecurityClient.Role dbRole)
        {
            IRole role;
            if (roles.TryGetValue(dbRole.Id, out role))
            {
                ((EmpathyRole) role).UpdateRole(dbRole);
            }
            else
            {
                role = new EmpathyRole(repository, dbRole);
                roles[dbRole.Id] = role;
            }
            return role;
        }

        public void Save(IRole role)
        {
            // Any IRole that is not an EmpathyRole throws InvalidCastException here.
            var empathyRole = (EmpathyRole) role;
            if (empathyRole.IsModified)
            {
                service.SaveRole(empathyRole.Role);
                UpdateRights(empathyRole);
                // Cleared only after the role and its rights are both stored, so if UpdateRights
                // throws, the role stays modified and can be saved again.
                empathyRole.IsModified = false;
            }
        }

        private void UpdateRights(EmpathyRole role)
        {
            var targets = role.Targets;
            var addRights = new Services.SecurityClient.RoleRights {Targets = targets.AddedTargets};
            var removeRights = new Services.SecurityClient.RoleRights {Targets = targets.RemovedTargets};
            // Added and removed targets go out in one call, and only when either list is non-null.
            if (addRights.Targets != null || removeRights.Targets != null)
            {
                var error = service.UpdateRoleRights(role.Id, addRights, removeRights);
                if (error != null)
                {
                    // A non-null error string aborts before CommitChanges, so the pending target
                    // changes remain.
                    throw new SecurityException(error);
                }
                targets.CommitChanges();
            }
        }

        public void Delete(IRole role)
        {
            var empathyRole = (EmpathyRole) role;
            // The cache entry is removed only after the service call returns.
            service.DeleteRole(empathyRole.Role);
            lock (syncRoot)
            {
                roles.Remove(empathyRole.Id);
            }
        }

        [Subscribe("Tenant.Changed")]
        private void OnTenantChanged(object sender, System.EventArgs e)
        {
            lock (syncRoot)
            {
                // The next AllRoles triggers a full reload.
                allRolesLoaded = false;
                roles.Clear();
            }
        }

        /// <summary>
        /// Runs on a background delivery thread, which is why the cache is touched only under the
        /// lock.
        /// </summary>
        [Subscribe("Configuration.RoleAdded", Thread = DeliveryThread.Background)]
        [Subscribe("Configuration.RoleUpdated", Thread = DeliveryThread.Background)]
        private void OnRoleUpdated(object sender, NotificationEventArgs e)
        {
            var query = new Services.SecurityClient.RoleQuery {Id = e.Id};
            var dbRoles = service.GetRoles(query);
            lock (syncRoot)
            {
                foreach (var dbRole in dbRoles)
                {
                    UpdateOrCreateRole(dbRole);
                    // Raised once per returned role while syncRoot is held, on the background
                    // thread. If the service returns no role, no event is raised.
                    OnRolesChanged(e);
                }
            }
        }

        [Subscribe("Configuration.RoleRemoved", Thread = DeliveryThread.Background)]
        private void OnRoleRemoved(object sender, NotificationEventArgs e)
        {
            lock (syncRoot)
            {
                // The event is raised even when the id was not cached.
                roles.Remove(e.Id);
                OnRolesChanged(e);
            }
        }

        private void OnRolesChanged(NotificationEventArgs e)
        {
            if (RolesChanged != null)
            {
                RolesChanged(this, e);
            }
        }
    }
}
