/*
 * User set that exposes the ids of added and removed users, accepts either an id or a user for
 * lookup and removal, and declares CommitChanges.
 */
using System;
using System.Collections.Generic;

namespace Zennonix.Empathy.Admin.Data.Security
{
    public interface IUserCollection : IEnumerable<IUser>
    {
        Int32[] AddedUsers { get; }
        Int32[] RemovedUsers { get; }
        Boolean Contains(Int32 userId);
        Boolean Contains(IUser user);
        void Add(IUser user);
        Boolean Remove(Int32 userId);
        Boolean Remove(IUser user);
        void CommitChanges();
    }
}
