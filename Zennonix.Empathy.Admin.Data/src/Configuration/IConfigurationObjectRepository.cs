/*
 * Factory for the lazily built group-user and user-group collections, plus a mapping refresh that
 * EmpathyUser.UpdateUser calls with a tenant id.
 */
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Admin.Data.Security;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
    public interface IConfigurationObjectRepository
    {
        IUserCollection CreateGroupUsers(IGroup group);
        IGroupCollection CreateUserGroups(IUser user);
        void RefreshUserGroupMapping(int tenantId);
    }
}
