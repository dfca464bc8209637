/*
 * Role editor presenter over a role repository. It offers a filtered role list with a current
 * role; create, save and delete; and adding or removing system targets chosen from available
 * items.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    using System;
    using System.Collections.Generic;

    using Zennonix.Empathy.Admin.Data.Security;
    using Zennonix.Empathy.Services;
    using Zennonix.Empathy.Services.SecurityClient;

    using Ninject.Framework.WinForms;

    /// <summary>
    /// Interface definition for the role editor presenter.
    /// </summary>
    public interface IRoleEditorPresenter : IPresenter
    {
        /// <summary>
        /// The role repository exposes an event of the same name and type.
        /// </summary>
        event EventHandler<NotificationEventArgs> RolesChanged;

        IRoleRepository RoleRepository { get; }
        IEnumerable<IRole> Roles { get; }
        IRole CurrentRole { get; set; }

        IEnumerable<SystemTargetItem> AvailableItems { get; }
        SystemTargetItem DefaultItem { get; }
        
        /// <summary>
        /// The same string pair appears on the user editor presenter.
        /// </summary>
        string SaveExceptionResourceKey { get; }
        string SaveExceptionParameter { get; }

        void ReloadRoles(string filter);

        IRole CreateRole();
        void DeleteRole();
        void SaveRole();

        void AddTarget(SystemTarget target);
        void RemoveTarget(SystemTarget target);
    }
}
