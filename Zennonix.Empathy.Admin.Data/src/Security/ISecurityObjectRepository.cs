/*
 * Factory for a user's role set and a role's target set; EmpathyUser.Roles calls the first.
 */
namespace Zennonix.Empathy.Admin.Data.Security
{
    public interface ISecurityObjectRepository
    {
        IRoleCollection CreateUserRoles(IUser user);
        IRoleTargetCollection CreateRoleTargets(IRole role);
    }
}
