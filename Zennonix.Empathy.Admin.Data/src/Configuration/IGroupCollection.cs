/*
 * Group set that exposes the ids of added and removed groups, accepts either an id or a group for
 * lookup and removal, and declares CommitChanges.
 */
using System;
using System.Collections.Generic;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
    public interface IGroupCollection : IEnumerable<IGroup>
    {
        Int32[] AddedGroups { get; }
        Int32[] RemovedGroups { get; }
        Boolean Contains(Int32 groupId);
        Boolean Contains(IGroup group);
        void Add(IGroup group);
        Boolean Remove(Int32 groupId);
        Boolean Remove(IGroup group);
        void CommitChanges();
    }
}
