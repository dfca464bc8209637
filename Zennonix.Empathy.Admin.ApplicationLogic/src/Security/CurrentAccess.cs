using System.Collections.Generic;
using System.Linq;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    /// <summary>
    /// Access rights of the signed-in user: the user record and the targets of all their roles,
    /// loaded from the security service on first use and again after a change of the user or of a
    /// role.
    /// </summary>
    public class CurrentAccess : ICurrentAccess
    {
        private readonly object syncRoot = new object();

        private User user;

        private HashSet<SystemTarget> targets;

        [Inject]
        public ISecurityService SecurityService { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        /// <summary>
        /// A supervisor user; the user record knows no other kind of super user.
        /// </summary>
        public bool IsSuperUser
        {
            get { var u = User; return u != null && u.UserType == UserType.Supervisor; }
        }

        public bool IsAdminUser
        {
            get { return HasTarget(SystemTarget.Administrator); }
        }

        /// <summary>
        /// The user record carries no read-only flag, so no user is a read-only super user.
        /// </summary>
        public bool IsReadOnlySuperUser
        {
            get { return false; }
        }

        public int TenantId
        {
            get { var u = User; return u != null ? u.TenantId : 0; }
        }

        public int UserId
        {
            get { var u = User; return u != null ? u.Id : 0; }
        }

        public string BackendLookup
        {
            get { var u = User; return u != null ? u.Hash : null; }
        }

        public IEnumerable<SystemTarget> Targets
        {
            get
            {
                lock (syncRoot)
                {
                    Load();
                    return targets.ToArray();
                }
            }
        }

        public bool HasTarget(SystemTarget target)
        {
            lock (syncRoot)
            {
                Load();
                return targets.Contains(target);
            }
        }

        public bool HasFeatureLicense(LicenseType type)
        {
            return TenantRepository.HasFeatureLicense(type);
        }

        private User User
        {
            get
            {
                lock (syncRoot)
                {
                    Load();
                    return user;
                }
            }
        }

        /// <summary>
        /// Callers hold syncRoot. Without a signed-in user there are no rights at all, and the
        /// next use asks again.
        /// </summary>
        private void Load()
        {
            if (user != null)
            {
                return;
            }

            var myUser = SecurityService.GetMyUser();
            if (myUser == null)
            {
                targets = new HashSet<SystemTarget>();
                return;
            }

            var loadedTargets = new HashSet<SystemTarget>();
            var rights = SecurityService.GetUserRights(myUser.Id);
            if (rights != null && rights.Roles != null)
            {
                foreach (var roleId in rights.Roles)
                {
                    var roleRights = SecurityService.GetRoleRights(roleId);
                    if (roleRights != null && roleRights.Targets != null)
                    {
                        loadedTargets.UnionWith(roleRights.Targets);
                    }
                }
            }

            targets = loadedTargets;
            user = myUser;
        }

        [Subscribe("Configuration.UserUpdated", Thread = DeliveryThread.Background)]
        [Subscribe("Configuration.RoleUpdated", Thread = DeliveryThread.Background)]
        [Subscribe("Configuration.RoleRemoved", Thread = DeliveryThread.Background)]
        private void OnRightsChanged(object sender, NotificationEventArgs e)
        {
            lock (syncRoot)
            {
                user = null;
                targets = null;
            }
        }
    }
}
