/*
 * A user's role list that tracks changes against the roles it was built from. The interface Add
 * and both Remove methods work by role Id and mark the owning user as modified whenever the list
 * actually changes. AddedRoles and RemovedRoles give the difference from the stored array until
 * CommitChanges resets that baseline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennonix.Empathy.Admin.Data.Security;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    public class UserRoleCollection : List<IRole>, IRoleCollection
    {
        private readonly IUser owner;
        private IRole[] storedRoles;

        public int[] AddedRoles
        {
            get
            {
                var added = new List<int>();
                foreach (var role in this)
                {
                    // Repeated Ids are reported once; for example, two new role instances with Id
                    // 7 give {7}.
                    if (Array.IndexOf(storedRoles, role) < 0 && !added.Contains(role.Id))
                        added.Add(role.Id);
                }
                return added.Count == 0 ? null : added.ToArray();
            }
        }

        public int[] RemovedRoles
        {
            get
            {
                var removed = new List<int>();
                foreach (var storedRole in storedRoles)
                {
                    if (!Contains(storedRole))
                        removed.Add(storedRole.Id);
                }
                return removed.Count == 0 ? null : removed.ToArray();
            }
        }

        public UserRoleCollection(IUser owner, IRole[] roles)
        {
            this.owner = owner;
            storedRoles = roles;
            AddRange(roles);
        }

        public bool Contains(int roleId)
        {
            return this.Any(r => r.Id == roleId);
        }

        void IRoleCollection.Add(IRole role)
        {
            // Roles with Id 0 are ignored, as are roles whose Id is already present; only an
            // actual insertion marks the owner as modified.
            if (role.Id == 0) return;
            if (this.All(r => r.Id != role.Id))
            {
                Add(role);
                owner.SetAsModified();
            }
        }

        public bool Remove(int roleId)
        {
            // Every entry with this Id is removed, not just the first.
            if (RemoveAll(r => r.Id == roleId) > 0)
            {
                owner.SetAsModified();
                return true;
            }
            return false;
        }

        bool IRoleCollection.Remove(IRole role)
        {
            // Matches by Id, not by instance, so another object with the same Id also removes the
            // entry.
            if (RemoveAll(r => r.Id == role.Id) > 0)
            {
                owner.SetAsModified();
                return true;
            }
            return false;
        }

        public void CommitChanges()
        {
            // After this, AddedRoles and RemovedRoles return null until the list changes again.
            storedRoles = ToArray();
        }
    }
}
