/*
 * User editor presenter over a paged, sorted user list with a current user. It covers role and
 * group assignment; saving, creating, deleting and importing users; password generation and reset
 * emails; and tenant module and parameter queries. Three change events cover roles, groups and
 * users.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Windows.Forms;

    using Zennonix.Empathy.Admin.Data.Configuration;
    using Zennonix.Empathy.Admin.Data.Security;
    using Zennonix.Empathy.Services;
    using Zennonix.Empathy.Services.ConfigurationClient;
    using Zennonix.Empathy.Services.EmailClient;
    using Zennonix.Empathy.Services.SecurityClient;

    using Ninject.Framework.WinForms;

    /// <summary>
    /// Interface definition for the user editor presenter.
    /// </summary>
    public interface IUserEditorPresenter : IPresenter
    {
        event EventHandler<NotificationEventArgs> RolesChanged;
        event EventHandler<NotificationEventArgs> GroupsChanged;
        event EventHandler<NotificationEventArgs> UsersChanged;

        /// <summary>
        /// Paging state has no setters; the page moves through NextPage and PrevPage.
        /// </summary>
        int CurrentUserCount { get; }
        int MaxPages { get; }
        int CurrentPageNumber { get; }

        UserSortBy SortBy { get; set; }
        SortOrder SortOrder { get; set; }

        IUserRepository UserRepository { get; }
        IList<IUser> Users { get; }
        IUser CurrentUser { get; set; }

        string SaveExceptionResourceKey { get; }
        string SaveExceptionParameter { get; }

        IEnumerable<IRole> AllRoles { get; }
        IEnumerable<IGroup> AllGroups { get; }

        bool IsSuperUser { get; }
        bool IsAdminUser { get; }
        bool SupportsEnterpriseInsight { get; }

        bool ExistEiUser(string name);

        /// <summary>
        /// Add and remove take a single role or group and name no user.
        /// </summary>
        void AddRole(IRole role);
        void RemoveRole(IRole role);

        void AddGroup(IGroup group);
        void RemoveGroup(IGroup group);

        void SaveUser();

        IUser CreateUser();
        void DeleteUser();
        void ReloadUsers(string filter);

        void NextPage();
        void PrevPage();

        /// <summary>
        /// Import takes rows from a DataTable and reports one bool for the whole table.
        /// </summary>
        bool ImportUsers(DataTable table);

        string GenerateSecurePassword(int tenantId);
        /// <summary>
        /// Returns an int, the same type GetEmailStatus takes as its mail code.
        /// </summary>
        int SendPasswordResetEmail(int userId);

        EmailResult GetEmailStatus(int mailCode);

        string GetTenantParameterValue(string parameterName);

        bool HasAssignedTenantModule(string moduleName, ClientType clientType);

        bool RoutingsAvailable();

        List<int> CurrentAccessGroups();
    }
}
