using System.Collections.Generic;

using Ninject.Core;

using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    /// <summary>
    /// Builds the role list of a user and the target list of a role from the rights the security
    /// service holds. Twin of ConfigurationObjectRepository.
    /// </summary>
    public class SecurityObjectRepository : ISecurityObjectRepository
    {
        private readonly IKernel kernel;
        private readonly ISecurityService securityService;
        private IRoleRepository roleRepository;

        /// <summary>
        /// Resolved on first use, because the role repository itself needs this repository.
        /// </summary>
        private IRoleRepository RoleRepository
        {
            get
            {
                if (roleRepository == null)
                {
                    roleRepository = kernel.Get<IRoleRepository>();
                }

                return roleRepository;
            }
        }

        public SecurityObjectRepository(IKernel kernel)
        {
            this.kernel = kernel;
            securityService = kernel.Get<ISecurityService>();
        }

        public IRoleCollection CreateUserRoles(IUser user)
        {
            var roles = new List<IRole>();

            // An unsaved user (Id 0) has no rights yet.
            if (user.Id != 0)
            {
                var rights = securityService.GetUserRights(user.Id);
                if (rights != null && rights.Roles != null)
                {
                    foreach (var roleId in rights.Roles)
                    {
                        var role = RoleRepository.Get(roleId);
                        if (role != null)
                        {
                            roles.Add(role);
                        }
                    }
                }
            }

            return new UserRoleCollection(user, roles.ToArray());
        }

        public IRoleTargetCollection CreateRoleTargets(IRole role)
        {
            SystemTarget[] targets = null;

            if (role.Id != 0)
            {
                var rights = securityService.GetRoleRights(role.Id);
                if (rights != null)
                {
                    targets = rights.Targets;
                }
            }

            return new RoleTargetCollection(role, targets ?? new SystemTarget[0]);
        }
    }
}
