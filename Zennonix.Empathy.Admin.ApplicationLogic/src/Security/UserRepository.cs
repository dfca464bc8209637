/*
 * Wraps the security service's user records in EmpathyUser objects and keeps one instance per user
 * id, so callers that hold a user see later updates. Reads go through Query, which fetches every
 * matching user unpaged, and each result passes Wrap, which refreshes the cached instance or
 * creates and stores a new one. AllUsers also keeps the selected tenant's list until a save,
 * delete, tenant change or user notification clears it. Saves and deletes go to the service first
 * and then adjust the cache; the broker handlers do the same for changes made elsewhere and then
 * raise UsersChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    /// <summary>
    /// Caches users by id so each user is wrapped only once; cache access goes through syncRoot
    /// because user notifications arrive on a background thread.
    /// </summary>
    public class UserRepository : IUserRepository
    {
        private const string unfiltered = "";

        /// <summary>
        /// Tenant id 0 asks the service for the users of every tenant.
        /// </summary>
        private const int allTenants = 0;

        /// <summary>
        /// Guards users and tenantUsers. Service calls stay outside the lock except in AllUsers,
        /// which queries while holding it.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Keyed by user id across tenants. Wrap and SaveUserToTenant add entries; deletes, removal
        /// notices and tenant changes take them out.
        /// </summary>
        private readonly Dictionary<int, IUser> users = new Dictionary<int, IUser>();

        private readonly ISecurityService service;

        private readonly ISecurityObjectRepository securityRepository;

        private readonly IConfigurationObjectRepository configurationRepository;

        private readonly ITenantRepository tenants;

        /// <summary>
        /// The users of the selected tenant from the last unfiltered load; null until loaded or
        /// after a change.
        /// </summary>
        private List<IUser> tenantUsers;

        public UserRepository(ISecurityService securityService, ISecurityObjectRepository securityObjectRepository,
            IConfigurationObjectRepository configurationObjectRepository, ITenantRepository tenantRepository)
        {
            service = securityService;
            securityRepository = securityObjectRepository;
            configurationRepository = configurationObjectRepository;
            tenants = tenantRepository;
        }

        /// <summary>
        /// Delivered on the background thread of the add, update and remove notifications, after
        /// the cache has changed.
        /// </summary>
        public event EventHandler<NotificationEventArgs> UsersChanged;

        public IEnumerable<IUser> AllUsers
        {
            get
            {
                lock (syncRoot)
                {
                    if (tenantUsers == null)
                    {
                        // Loading under the lock makes concurrent readers wait for this one query
                        // instead of each starting its own.
                        tenantUsers = Wrap(Query(tenants.SelectedTenantId, unfiltered, null));
                    }
                    // A copy is returned, so the cached list cannot be altered through the
                    // returned reference.
                    return new List<IUser>(tenantUsers);
                }
            }
        }

        public IEnumerable<IUser> AllUsersFromAllTenants
        {
            // Not cached: every read queries all tenants, although the wrapped users still enter
            // the id cache.
            get { return Wrap(Query(allTenants, unfiltered, null)); }
        }

        public IUser Create()
        {
            // Nothing is sent to the service or cached until Save; the tenant is the one selected
            // at this moment.
            return new EmpathyUser(securityRepository, configurationRepository, new User { TenantId = tenants.SelectedTenantId });
        }

        /// <summary>
        /// Id zero and ids the service does not know yield null.
        /// </summary>
        public IUser Get(int userId)
        {
            if (userId == 0)
            {
                return null;
            }

            lock (syncRoot)
            {
                IUser user;
                // A hit returns the cached instance without calling the service.
                if (users.TryGetValue(userId, out user))
                {
                    return user;
                }
            }

            // A miss searches the users of all tenants, so ids from other tenants are found too.
            var dbUser = FindById(userId);
            return dbUser == null ? null : Wrap(dbUser);
        }

        public IUser Get(string userName)
        {
            // The service matches names containing the text, and the case-sensitive exact
            // comparison then picks the one whole-name match. For "ann", a result of "anna" and
            // "ann" yields "ann".
            var dbUser = Query(tenants.SelectedTenantId, userName, null).FirstOrDefault(u => u.Name == userName);
            return dbUser == null ? null : Wrap(dbUser);
        }

        public IUser GetAllTenantUsers(string userName)
        {
            // The same exact-name lookup, run across all tenants.
            var dbUser = Query(allTenants, userName, null).FirstOrDefault(u => u.Name == userName);
            return dbUser == null ? null : Wrap(dbUser);
        }

        public int GetCount(string nameContains)
        {
            // Counts by fetching the full unpaged list of matches.
            return Query(tenants.SelectedTenantId, nameContains, null).Count();
        }

        public int GetCountFromGroups(string nameContains, int[] groups)
        {
            return Query(tenants.SelectedTenantId, nameContains, groups).Count();
        }

        public IEnumerable<IUser> Find(string nameContains, UserSortBy sortBy, bool sortDesc, int pageNum, int pageSize, int[] groups)
        {
            // Sorting and paging are left to the service; unlike Query, the page arguments are
            // passed through as given.
            return Wrap(service.GetUsers(tenants.SelectedTenantId, nameContains, sortBy, sortDesc, pageNum, pageSize, groups));
        }

        /// <summary>
        /// Every user of the tenant whose name contains the text, optionally only members of the
        /// groups, unpaged.
        /// </summary>
        private IEnumerable<User> Query(int tenantId, string nameContains, int[] groups)
        {
            return service.GetUsers(tenantId, nameContains, UserSortBy.Name, false, 0, 0, groups);
        }

        private User FindById(int userId)
        {
            // Scans the unfiltered list of all tenants for the id; null when no user has it.
            return Query(allTenants, unfiltered, null).FirstOrDefault(u => u.Id == userId);
        }

        public void Save(IUser user)
        {
            // Saves into the tenant the user already belongs to.
            SaveUserToTenant(user, user.TenantId);
        }

        /// <summary>
        /// Unmodified users are skipped; role changes are sent after the user is stored, and are
        /// committed only when the service reports no error.
        /// </summary>
        public void SaveUserToTenant(IUser user, int tenantId)
        {
            // Only EmpathyUser instances are accepted; any other IUser makes this cast throw
            // InvalidCastException.
            var empathyUser = (EmpathyUser)user;
            if (empathyUser.IsModified)
            {
                service.SaveUserToTenant(empathyUser.User, tenantId);
                // If this throws, IsModified stays true and the cache is left unchanged, so a
                // later save sends the user again.
                UpdateRights(empathyUser);
                empathyUser.IsModified = false;
                lock (syncRoot)
                {
                    users[empathyUser.Id] = empathyUser;
                    // Dropping the tenant list makes the next AllUsers read reload it, picking up
                    // name or tenant changes.
                    tenantUsers = null;
                }
            }
        }

        private void UpdateRights(EmpathyUser user)
        {
            // Only a UserRoleCollection tracks added and removed roles; with any other collection
            // rights are left untouched.
            var roles = user.Roles as UserRoleCollection;
            if (roles == null)
            {
                return;
            }
            var added = roles.AddedRoles;
            var removed = roles.RemovedRoles;
            // Sent when either side has changes; the side without changes goes out as null.
            if (added != null || removed != null)
            {
                var error = service.UpdateUserRights(user.Id, new UserRights { Roles = added }, new UserRights { Roles = removed });
                if (error != null)
                {
                    throw new SecurityException(error);
                }
                // Changes are committed only after success, so rejected changes stay pending for
                // the next save.
                roles.CommitChanges();
            }
        }

        public void Delete(IUser user)
        {
            var empathyUser = (EmpathyUser)user;
            service.DeleteUser(empathyUser.User);
            lock (syncRoot)
            {
                // Removed from the cache even if callers still hold the instance; a later Get by
                // id fetches the user anew.
                users.Remove(empathyUser.Id);
                tenantUsers = null;
            }
        }

        private List<IUser> Wrap(IEnumerable<User> dbUsers)
        {
            var list = new List<IUser>();
            foreach (var dbUser in dbUsers)
            {
                list.Add(Wrap(dbUser));
            }
            return list;
        }

        /// <summary>
        /// An existing instance is updated in place so references already held elsewhere see the
        /// new data.
        /// </summary>
        private IUser Wrap(User dbUser)
        {
            lock (syncRoot)
            {
                IUser user;
                if (users.TryGetValue(dbUser.Id, out user))
                {
                    ((EmpathyUser)user).UpdateUser(dbUser);
                }
                else
                {
                    user = new EmpathyUser(securityRepository, configurationRepository, dbUser);
                    users[dbUser.Id] = user;
                }
                return user;
            }
        }

        /// <summary>
        /// On a tenant switch both caches are emptied, so AllUsers and later lookups reload from
        /// the service.
        /// </summary>
        [Subscribe("Tenant.Changed")]
        private void OnTenantChanged(object sender, EventArgs e)
        {
            lock (syncRoot)
            {
                users.Clear();
                tenantUsers = null;
            }
        }

        /// <summary>
        /// Handles additions and updates on a background thread. The record is fetched before
        /// taking the lock, so the service call does not block other cache users. Wrap then updates
        /// any instance already handed out.
        /// </summary>
        [Subscribe("Configuration.UserAdded", Thread = DeliveryThread.Background)]
        [Subscribe("Configuration.UserUpdated", Thread = DeliveryThread.Background)]
        private void OnUserUpdated(object sender, NotificationEventArgs e)
        {
            var dbUser = FindById(e.Id);
            lock (syncRoot)
            {
                // Null when the user is no longer found; in that case only the tenant list is
                // reset.
                if (dbUser != null)
                {
                    Wrap(dbUser);
                }
                tenantUsers = null;
            }
            // Raised after the lock is released, so subscribers do not run while holding syncRoot.
            OnUsersChanged(e);
        }

        [Subscribe("Configuration.UserRemoved", Thread = DeliveryThread.Background)]
        private void OnUserRemoved(object sender, NotificationEventArgs e)
        {
            lock (syncRoot)
            {
                users.Remove(e.Id);
                tenantUsers = null;
            }
            OnUsersChanged(e);
        }

        private void OnUsersChanged(NotificationEventArgs e)
        {
            // Copied to a local so that a subscriber removed between the check and the call cannot
            // cause a NullReferenceException.
            var handler = UsersChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
