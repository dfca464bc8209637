/*
 * Contracts for editing groups. IGroupEditorPresenter keeps a settable CurrentGroup from Groups,
 * creates, saves and deletes groups, takes IUser values for AddUser and RemoveUser, and exposes a
 * GroupsChanged event. IGroupEditorView has one UpdateGroups method.
 */
using System;
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IGroupEditorPresenter : Ninject.Framework.WinForms.IPresenter
    {
        /// <summary>
        /// Uses NotificationEventArgs, the same argument type as the GroupsChanged event on
        /// IGroupRepository.
        /// </summary>
        event EventHandler<NotificationEventArgs> GroupsChanged;

        IGroupRepository GroupRepository { get; }
        ITenantRepository TenantRepository { get; }

        IEnumerable<IGroup> Groups { get; }
        IGroup CurrentGroup { get; set; }

        IEnumerable<IUser> AllUsers { get; }
        IEnumerable<Routing> Routings { get; }
        bool GroupConfigurationChanged { get; }
        bool SupportsEnterpriseInsight { get; }

        string GetTenantParameter(string parameterName);

        void ReloadGroups(string filter);
        IGroup CreateGroup();
        void DeleteGroup();
        void SaveGroup();

        void AddUser(IUser user);
        void RemoveUser(IUser user);

        void SynchronizeUsers();
    }

    public interface IGroupEditorView : Ninject.Framework.WinForms.IView
    {
        void UpdateGroups();
    }


    /// <summary>
    /// Inherits View, Tenant, IsSuperUser, Save, Delete, CopyToAll and CheckHierarchy from
    /// ITenantParametersPresenter and adds CurrentGroup plus UpdateParameters.
    /// </summary>
    public interface IGroupParametersPresenter : ITenantParametersPresenter
    {
        IGroup CurrentGroup { get; set; }

        void UpdateParameters();
    }
}
