/*
 * Role storage: all roles, lookup by id, by name substring or by tenant, create with or without a
 * tenant id, save, delete and a change event.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    using System;
    using System.Collections.Generic;

    using Zennonix.Empathy.Admin.Data.Security;
    using Zennonix.Empathy.Services;

    public interface IRoleRepository
    {
        IEnumerable<IRole> AllRoles { get; }

        event EventHandler<NotificationEventArgs> RolesChanged;
        
        IRole Create();
        IRole Create(int tenantId);
        IRole Get(int roleId);

        IEnumerable<IRole> Find(string nameContains);
        IEnumerable<IRole> FindByTenantId(int tenantId);

        void Save(IRole role);
        void Delete(IRole role);
    }
}
