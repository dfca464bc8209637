// Replaces the Empathy server's security service: users, roles and their rights (system targets) in the shared store.
using System;
using System.Collections.Generic;
using System.Linq;
using Zennonix.Empathy.Services.SecurityClient;
using Zennonix.Empathy.Services.StandIn;

namespace Zennonix.Empathy.Services
{
    public class SecurityService : ISecurityService
    {
        static ServerStore S { get { return ServerStore.Shared; } }

        // The user whose name and password match ServiceConfiguration.Username/Password; null if none does.
        public User GetMyUser()
        {
            var name = ServiceConfiguration.Username;
            if (string.IsNullOrEmpty(name))
                return null;
            return S.Query<User>(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase)
                && (u.Password ?? "") == (ServiceConfiguration.Password ?? "") && !u.AccountLocked).FirstOrDefault();
        }

        public IEnumerable<User> GetUsers(int tenantId, string nameContains, UserSortBy sortBy, bool sortDesc, int pageNum, int pageSize, int[] groupIds)
        {
            var members = groupIds != null && groupIds.Length > 0 ? groupIds.SelectMany(g => S.Lefts("GroupMapping", g)).ToArray() : null;
            var users = S.Query<User>(u => (tenantId == 0 || u.TenantId == tenantId)
                && (string.IsNullOrEmpty(nameContains) || (u.Name ?? "").IndexOf(nameContains, StringComparison.OrdinalIgnoreCase) >= 0)
                && (members == null || members.Contains(u.Id)));
            Func<User, object> key;
            switch (sortBy)
            {
                case UserSortBy.FirstName: key = u => u.FirstName ?? ""; break;
                case UserSortBy.LastName: key = u => u.LastName ?? ""; break;
                case UserSortBy.EmailAddress: key = u => u.EmailAddress ?? ""; break;
                case UserSortBy.Id: key = u => u.Id; break;
                default: key = u => u.Name ?? ""; break;
            }
            return ConfigurationService.Page(users, key, sortDesc, pageNum, pageSize);
        }

        public IEnumerable<User> GetUsersFromGroup(int groupId, int p2)
        {
            var members = S.Lefts("GroupMapping", groupId);
            return S.Query<User>(u => members.Contains(u.Id));
        }

        // Login names are unique across all tenants; a clash refuses the save: a new user keeps Id 0, a stored
        // one gets the refusal as an exception.
        public void SaveUserToTenant(User user, int tenantId)
        {
            user.TenantId = tenantId;
            if (string.IsNullOrEmpty(user.Hash))
                user.Hash = Guid.NewGuid().ToString("D");
            if (!S.Save(user, u => string.Equals(u.Name, user.Name, StringComparison.OrdinalIgnoreCase), "User") && user.Id != 0)
                throw new DoNotDeliverException(string.Format("The user name {0} is taken.", user.Name));
        }

        public void DeleteUser(User user)
        {
            S.RemoveLinks("GroupMapping", l => l.Left == user.Id);
            S.RemoveLinks("UserRole", l => l.Left == user.Id);
            S.Delete<User>(user.Id, "User");
        }

        public UserRights GetUserRights(int userId)
        {
            return new UserRights { Roles = S.Rights("UserRole", userId) };
        }

        public string UpdateUserRights(int userId, UserRights addedRights, UserRights removedRights)
        {
            if (S.Get<User>(userId) == null)
                return string.Format("User {0} does not exist.", userId);
            var added = addedRights != null ? addedRights.Roles : null;
            var unknown = (added ?? new int[0]).FirstOrDefault(r => S.Get<Role>(r) == null);
            if (unknown != 0)
                return string.Format("Role {0} does not exist.", unknown);
            S.ChangeLinks("UserRole", userId, added, removedRights != null ? removedRights.Roles : null);
            ServerStore.Raise("User", "Updated", userId);
            return null;
        }

        public IEnumerable<Role> GetRoles(RoleQuery query)
        {
            query = query ?? new RoleQuery();
            return S.Query<Role>(r => (query.Id == 0 || r.Id == query.Id)
                && (query.TenantIdEquals == 0 || r.TenantId == query.TenantIdEquals)
                && (string.IsNullOrEmpty(query.NameContains) || (r.Name ?? "").IndexOf(query.NameContains, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        // Role names are unique within a tenant; a clash refuses the save as for users.
        public void SaveRole(Role role)
        {
            if (!S.Save(role, r => r.TenantId == role.TenantId && string.Equals(r.Name, role.Name, StringComparison.OrdinalIgnoreCase), "Role") && role.Id != 0)
                throw new DoNotDeliverException(string.Format("The role name {0} is taken.", role.Name));
        }

        public RoleRights GetRoleRights(int roleId)
        {
            return new RoleRights { Targets = S.Rights("RoleTarget", roleId).Select(t => (SystemTarget)t).ToArray() };
        }

        public string UpdateRoleRights(int roleId, RoleRights addedRights, RoleRights removedRights)
        {
            if (S.Get<Role>(roleId) == null)
                return string.Format("Role {0} does not exist.", roleId);
            Func<RoleRights, int[]> ids = r => r != null && r.Targets != null ? r.Targets.Select(t => (int)t).ToArray() : null;
            S.ChangeLinks("RoleTarget", roleId, ids(addedRights), ids(removedRights));
            ServerStore.Raise("Role", "Updated", roleId);
            return null;
        }

        public void DeleteRole(Role role)
        {
            S.RemoveLinks("RoleTarget", l => l.Left == role.Id);
            S.RemoveLinks("UserRole", l => l.Right == role.Id);
            S.Delete<Role>(role.Id, "Role");
        }
    }
}
