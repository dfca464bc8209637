/*
 * Wraps a Group record from the configuration service so it can be edited and bound. Each setter
 * writes straight to the wrapped Group, marks the object modified and calls OnPropertyChanged with
 * its own name. The group's users are fetched lazily through the repository passed to the
 * constructor and cached. UpdateGroup swaps in a new record and clears that cache, so the next
 * read of Users builds a fresh collection.
 */
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Admin.Data.Security;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
	public class EmpathyGroup : EmpathyObject, IGroup
	{
        /// <summary>
        /// Only the constructor and UpdateGroup replace this record, and every wrapper property
        /// dereferences it, so it must be set before any of them is used.
        /// </summary>
        public Group Group { get; private set; }
        /// <summary>
        /// These setters mark the object modified even when the new value equals the old one.
        /// </summary>
        public int TenantId { get { return Group.TenantId; } set { Group.TenantId = value; IsModified = true; OnPropertyChanged("TenantId"); } }
        public string Hash { get { return Group.Hash; } set { Group.Hash = value; IsModified = true; OnPropertyChanged("Hash"); } }
        /// <summary>
        /// Unlike its neighbours, this setter compares first, so assigning the current value leaves
        /// IsModified untouched. The notified name is LdapGroup, although the stored field is
        /// LdapGroupMatch.
        /// </summary>
        public string LdapGroup { get { return (Group.LdapGroupMatch); } set { if (Group.LdapGroupMatch != value) { Group.LdapGroupMatch = value; IsModified = true; OnPropertyChanged("LdapGroup"); } } }
        public GroupType GroupType { get { return Group.GroupType; } set { Group.GroupType = value; IsModified = true; OnPropertyChanged("GroupType"); } }
        public int RoutingId { get { return Group.RoutingId; } set { Group.RoutingId = value; IsModified = true; OnPropertyChanged("RoutingId"); } }

        public string InsightServiceGroup { get { return Group.InsightServiceGroup; } set { Group.InsightServiceGroup = value; IsModified = true; OnPropertyChanged("InsightServiceGroup"); } }
        public string InsightLocation { get { return Group.InsightLocation; } set { Group.InsightLocation = value; IsModified = true; OnPropertyChanged("InsightLocation"); } }
        public string InsightDepartment { get { return Group.InsightDepartment; } set { Group.InsightDepartment = value; IsModified = true; OnPropertyChanged("InsightDepartment"); } }
        public string ExtServiceUrl { get { return Group.ExtServiceUrl; } set { Group.ExtServiceUrl = value; IsModified = true; OnPropertyChanged("ExtServiceUrl"); } }
        public string ExtServiceUsername { get { return Group.ExtServiceUsername; } set { Group.ExtServiceUsername = value; IsModified = true; OnPropertyChanged("ExtServiceUsername"); } }
        public string ExtServicePassword { get { return Group.ExtServicePassword; } set { Group.ExtServicePassword = value; IsModified = true; OnPropertyChanged("ExtServicePassword"); } }
        public int OverflowGroupId { get { return Group.OverflowGroupId;} set { Group.OverflowGroupId = value; IsModified = true; OnPropertyChanged("OverflowGroupId"); } }
        public int OverflowCount { get { return Group.OverflowCount; } set { Group.OverflowCount = value; IsModified = true; OnPropertyChanged("OverflowCount"); } }
        public int OverflowQueueSize { get { return Group.OverflowQueueSize; } set { Group.OverflowQueueSize = value; IsModified = true; OnPropertyChanged("OverflowQueueSize"); } }
        public bool OverflowShowReady { get { return Group.OverflowShowReady; } set { Group.OverflowShowReady = value; IsModified = true; OnPropertyChanged("OverflowShowReady"); } }

        private readonly IConfigurationObjectRepository repository;
        /// <summary>
        /// Null until Users is first read, and reset to null by UpdateGroup.
        /// </summary>
        private IUserCollection users;

        public IUserCollection Users
        {
            get
            {
                if (users == null)
                {
                    // The repository builds the collection from this group once, and later reads
                    // reuse it.
                    users = repository.CreateGroupUsers(this);
                }
                return users;
            }
        }

        public EmpathyGroup(IConfigurationObjectRepository repository, Group group) : base(group)
        {
            this.repository = repository;
            Group = group;
        }

        public void UpdateGroup(Group updatedGroup)
        {
            Group = updatedGroup;
            UpdateObject(Group);
            // Cleared after the record is replaced so that a collection built for the old record
            // is not returned; the next Users read asks the repository again.
            users = null;
        }

        public override string ToString()
        {
            // Name comes from the base class, so formatting the group as text shows its name.
            return Name;
        }
    }
}
