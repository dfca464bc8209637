/*
 * Lookups of a user-to-group mapping in both directions by id, with a support flag and a
 * per-tenant refresh.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    using System.Collections.Generic;

    public interface IUserGroupRepository
    {
        bool IsSupported { get; }

        IList<int> GetUsersOfGroup(int groupId);

        IList<int> GetGroupsOfUser(int userId);

        void RefreshUserGroupMapping(int tenantId);
    }
}
