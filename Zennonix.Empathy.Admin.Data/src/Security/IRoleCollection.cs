/*
 * Role set that exposes the ids of added and removed roles, accepts either an id or a role for
 * lookup and removal, and declares CommitChanges.
 */
using System;
using System.Collections.Generic;

namespace Zennonix.Empathy.Admin.Data.Security
{
    public interface IRoleCollection : IEnumerable<IRole>
    {
        Int32[] AddedRoles { get; }
        Int32[] RemovedRoles { get; }
        Boolean Contains(Int32 roleId);
        Boolean Contains(IRole role);
        void Add(IRole role);
        Boolean Remove(Int32 roleId);
        Boolean Remove(IRole role);
        void CommitChanges();
    }
}
