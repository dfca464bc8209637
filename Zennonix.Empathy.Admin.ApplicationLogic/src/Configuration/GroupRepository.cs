/*
 * Gives the admin application one shared IGroup instance per group id, built over the
 * configuration service. Every group read from the service goes through Wrap, which refreshes a
 * cached instance in place or creates and stores a new one. Saves and deletes made here update the
 * cache and raise GroupChanged. Added, updated and removed notifications from the service refresh
 * or drop cache entries and raise GroupsChanged. A tenant change empties the whole cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    /// <summary>
    /// Caches groups by id so each group is wrapped only once; cache access goes through syncRoot
    /// because group notifications arrive on a background thread. A save or delete made here is
    /// announced on "Group.Changed".
    /// </summary>
    public class GroupRepository : IGroupRepository
    {
        /// <summary>
        /// Empty name filter, used wherever a query should not narrow groups by name.
        /// </summary>
        private const string unfiltered = "";

        private readonly object syncRoot = new object();

        private readonly Dictionary<int, IGroup> groups = new Dictionary<int, IGroup>();

        private readonly IConfigurationService service;

        private readonly IConfigurationObjectRepository repository;

        private readonly ITenantRepository tenants;

        public GroupRepository(IConfigurationService configurationService, IConfigurationObjectRepository objectRepository,
            ITenantRepository tenantRepository)
        {
            service = configurationService;
            repository = objectRepository;
            tenants = tenantRepository;
        }

        public event EventHandler<NotificationEventArgs> GroupsChanged;

        [Publish("Group.Changed")]
        public event EventHandler GroupChanged;

        public IEnumerable<IGroup> AllGroups
        {
            get { return Find(unfiltered); }
        }

        public IGroup Create()
        {
            return Create(tenants.SelectedTenantId);
        }

        public IGroup Create(int tenantId)
        {
            // A new group gets a fresh Guid as its hash and the Service type. It is not put in the
            // cache here, so GetById cannot find it before it is saved.
            return new EmpathyGroup(repository, new Group { TenantId = tenantId, Hash = Guid.NewGuid().ToString(), GroupType = GroupType.Service });
        }

        /// <summary>
        /// Id zero and ids the service does not know yield null.
        /// </summary>
        public IGroup GetById(int groupId)
        {
            if (groupId == 0)
            {
                return null;
            }

            lock (syncRoot)
            {
                IGroup group;
                // Only the cache lookup holds the lock; the service call below runs outside it,
                // and Wrap takes the lock again to store the result.
                if (groups.TryGetValue(groupId, out group))
                {
                    return group;
                }
            }

            var dbGroup = service.GetGroups(new GroupQuery { Id = groupId }).FirstOrDefault();
            return dbGroup == null ? null : Wrap(dbGroup);
        }

        public IGroup GetByHash(string groupHash)
        {
            // The query filters by name only, so every group is fetched and the hash is compared
            // in memory with a case-sensitive ==; only the match is wrapped.
            var dbGroup = service.GetGroups(new GroupQuery { NameContains = unfiltered }).FirstOrDefault(g => g.Hash == groupHash);
            return dbGroup == null ? null : Wrap(dbGroup);
        }

        public IEnumerable<IGroup> Find(string nameContains, GroupSortedBy sortBy, bool sortDesc, int pageNum, int pageSize)
        {
            var query = new GroupQuery
                        {
                            NameContains = nameContains,
                            SortBy = sortBy,
                            SortDesc = sortDesc,
                            PageNum = pageNum,
                            PageSize = pageSize
                        };
            // Every result goes through Wrap, so fetching the same group on two pages returns the
            // same instance.
            return Wrap(service.GetGroups(query));
        }

        public IEnumerable<IGroup> Find(string nameContains)
        {
            return Wrap(service.GetGroups(new GroupQuery { NameContains = nameContains }));
        }

        public IEnumerable<IGroup> FindByTenantId(int tenantId)
        {
            return Wrap(service.GetGroups(new GroupQuery { NameContains = unfiltered, TenantId = tenantId }));
        }

        /// <summary>
        /// Unmodified groups cause no service call; the flag is cleared only after SaveGroup
        /// returns, so a failed save can be retried.
        /// </summary>
        public void Save(IGroup group)
        {
            var empathyGroup = (EmpathyGroup)group;
            if (empathyGroup.IsModified)
            {
                service.SaveGroup(empathyGroup.Group);
                // If SaveGroup throws, the cache update and GroupChanged are skipped as well.
                empathyGroup.IsModified = false;
                lock (syncRoot)
                {
                    // This is how a group made by Create enters the cache, under whatever Id it
                    // holds after SaveGroup.
                    groups[empathyGroup.Id] = empathyGroup;
                }
                OnGroupChanged();
            }
        }

        public void Delete(IGroup group)
        {
            var empathyGroup = (EmpathyGroup)group;
            // A group that was never saved exists only in the caller's list.
            if (empathyGroup.Id != 0)
            {
                service.DeleteGroup(empathyGroup.Group);
                lock (syncRoot)
                {
                    // With the entry removed, a later GetById for this id goes back to the
                    // service.
                    groups.Remove(empathyGroup.Id);
                }
                OnGroupChanged();
            }
        }

        private List<IGroup> Wrap(IEnumerable<Group> dbGroups)
        {
            var list = new List<IGroup>();
            foreach (var dbGroup in dbGroups)
            {
                list.Add(Wrap(dbGroup));
            }
            return list;
        }

        /// <summary>
        /// An existing instance is updated in place so references already held elsewhere see the
        /// new data.
        /// </summary>
        private IGroup Wrap(Group dbGroup)
        {
            lock (syncRoot)
            {
                IGroup group;
                // Lookup and insert run under one lock, so two threads wrapping the same id cannot
                // create two instances.
                if (groups.TryGetValue(dbGroup.Id, out group))
                {
                    ((EmpathyGroup)group).UpdateGroup(dbGroup);
                }
                else
                {
                    group = new EmpathyGroup(repository, dbGroup);
                    groups[dbGroup.Id] = group;
                }
                return group;
            }
        }

        private void OnGroupChanged()
        {
            var handler = GroupChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        [Subscribe("Tenant.Changed")]
        private void OnTenantChanged(object sender, EventArgs e)
        {
            lock (syncRoot)
            {
                // The previous tenant's groups are dropped; instances already handed out keep
                // working but are no longer refreshed by Wrap.
                groups.Clear();
            }
        }

        [Subscribe("Configuration.GroupAdded", Thread = DeliveryThread.Background)]
        [Subscribe("Configuration.GroupUpdated", Thread = DeliveryThread.Background)]
        private void OnGroupUpdated(object sender, NotificationEventArgs e)
        {
            // The group is reloaded by the notified id; if it is already gone the query yields
            // null and only the event is raised.
            var dbGroup = service.GetGroups(new GroupQuery { Id = e.Id }).FirstOrDefault();
            if (dbGroup != null)
            {
                Wrap(dbGroup);
            }
            // GroupsChanged handlers run on the broker's background thread, the same thread as
            // this method.
            OnGroupsChanged(e);
        }

        [Subscribe("Configuration.GroupRemoved", Thread = DeliveryThread.Background)]
        private void OnGroupRemoved(object sender, NotificationEventArgs e)
        {
            lock (syncRoot)
            {
                // Removing an id that is not cached does nothing; Dictionary.Remove just returns
                // false.
                groups.Remove(e.Id);
            }
            OnGroupsChanged(e);
        }

        private void OnGroupsChanged(NotificationEventArgs e)
        {
            var handler = GroupsChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
