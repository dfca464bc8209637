using Zennonix.EnterpriseInsight.Services.SecurityClient;

namespace Zennonix.EnterpriseInsight.Services
{
	public interface ISecurityService
	{
		User[] GetUsers(UserQuery query);
		Role[] GetRoles(RoleQuery query);
		UserRights GetUserRights(int userId);
		void UpdateUserRights(int userId, UserRight[] addedRights, UserRight[] removedRights);
		/// <summary>
		/// A new user (Id 0) gets the Id the server gives it.
		/// </summary>
		void SaveUser(User user);
		void DeleteUser(User user);
	}

	public interface ISecurityServiceFactory
	{
		ISecurityService Create(string url);
	}
}
