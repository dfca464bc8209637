/*
 * Builds the membership collections that link users and groups, in both directions. When the
 * user-group repository reports IsSupported, member ids come from its mapping. Otherwise group
 * members come from the security service and user groups from a configuration service query. Each
 * id is then resolved through the user or group repository, and ids that resolve to null are
 * dropped. An entity with Id 0 always gets an empty collection.
 */
using System.Collections.Generic;
using System.Linq;

using Ninject.Core;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;

using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class ConfigurationObjectRepository : IConfigurationObjectRepository
    {
        private readonly IKernel kernel;
        private readonly ISecurityService securityService;
        private readonly IConfigurationService configurationService;
        private readonly IUserGroupRepository userGroupRepository;

        /// <summary>
        /// The user repository is resolved from the kernel on first access and cached in the field
        /// below, so later calls reuse the same instance.
        /// </summary>
        private IUserRepository UserRepository
        {
            get
            {
                if(userRepository == null)
                {
                    userRepository = kernel.Get<IUserRepository>();
                }

                return userRepository;
            }
        }

        private IUserRepository userRepository;

        /// <summary>
        /// The group repository is resolved lazily and cached in the same way as UserRepository.
        /// </summary>
        private IGroupRepository GroupRepository
        {
            get
            {
                if(groupRepository == null)
                {
                    groupRepository = kernel.Get<IGroupRepository>();
                }

                return groupRepository;
            }
        }

        private IGroupRepository groupRepository;

        /// <summary>
        /// The three services are resolved eagerly here, while the user and group repositories wait
        /// for first use.
        /// </summary>
        public ConfigurationObjectRepository(IKernel kernel)
        {
            this.kernel = kernel;
            securityService = kernel.Get<ISecurityService>();
            configurationService = kernel.Get<IConfigurationService>();
            userGroupRepository = kernel.Get<IUserGroupRepository>();
        }

        /// <summary>
        /// Members are always returned as instances from the user repository, whichever source
        /// supplied the ids.
        /// </summary>
        public IUserCollection CreateGroupUsers(IGroup group)
        {
            var members = new List<IUser>();

            // This access triggers the kernel lookup on the first call, even when the Id 0 case
            // below returns early.
            var userRepository = UserRepository;

            // A group with Id 0 returns an empty collection without querying any source.
            if(group.Id == 0)
            {
                return new GroupUserCollection(group, members.ToArray());
            }

            var userIds = userGroupRepository.GetUsersOfGroup(group.Id);

            if(userGroupRepository.IsSupported)
            {
                foreach(var userId in userIds)
                {
                    var u = userRepository.Get(userId);

                    if(u != null)
                    {
                        members.Add(u);
                    }
                }
            }
            else
            {
                // Only each returned user's Id is used here. The member object itself comes from
                // the user repository.
                var users = securityService.GetUsersFromGroup(group.Id, 0);

                foreach(var groupUser in users)
                {
                    var u = userRepository.Get(groupUser.Id);

                    if(u != null)
                    {
                        members.Add(u);
                    }
                }
            }

            return new GroupUserCollection(group, members.ToArray());
        }

        /// <summary>
        /// This mirrors CreateGroupUsers for the opposite direction: group ids are turned into
        /// group objects through the group repository.
        /// </summary>
        public IGroupCollection CreateUserGroups(IUser user)
        {
            var groups = new List<IGroup>();

            if(user.Id == 0)
            {
                return new UserGroupCollection(user, groups.ToArray());
            }

            var groupRepository = GroupRepository;

            var groupIds = userGroupRepository.GetGroupsOfUser(user.Id);

            if(userGroupRepository.IsSupported)
            {
                foreach(var groupId in groupIds)
                {
                    var g = groupRepository.GetById(groupId);

                    if(g != null)
                    {
                        groups.Add(g);
                    }
                }
            }
            else
            {                
                // The fallback asks the configuration service for groups whose user id equals this
                // user's, then re-fetches each group by Id.
                var groupArray = configurationService.GetGroups(new GroupQuery { UserIdEquals = user.Id });

                foreach(var group in groupArray)
                {
                    var g = groupRepository.GetById(group.Id);

                    if(g != null)
                    {
                        groups.Add(g);
                    }
                }
            }

            return new UserGroupCollection(user, groups.ToArray());
        }

        /// <summary>
        /// This only forwards the tenant id to the user-group repository.
        /// </summary>
        public void RefreshUserGroupMapping(int tenantId)
        {
            userGroupRepository.RefreshUserGroupMapping(tenantId);
        }
    }
}
