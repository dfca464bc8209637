/*
 * Holds a user's group memberships and tracks changes against the set that was last stored. The
 * constructor and CommitChanges record that baseline. AddedGroups and RemovedGroups compare the
 * current list with it. The Id-based add and remove methods mark the owning user as modified only
 * when the list actually changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Data.Security;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    public class UserGroupCollection : List<IGroup>, IGroupCollection
    {
        private readonly IUser owner;

        private IGroup[] storedGroups;

        /// <summary>
        /// Groups in the list but not in the baseline (matched by Equals), each Id listed once;
        /// null rather than an empty array when there are none.
        /// </summary>
        public int[] AddedGroups
        {
            get
            {
                var ids = new List<int>();
                foreach (var group in this)
                {
                    if (Array.IndexOf(storedGroups, group) < 0 && !ids.Contains(group.Id))
                    {
                        ids.Add(group.Id);
                    }
                }

                return ids.Count > 0 ? ids.ToArray() : null;
            }
        }

        /// <summary>
        /// Baseline groups that List.Contains no longer finds; null when none were removed.
        /// </summary>
        public int[] RemovedGroups
        {
            get
            {
                var ids = new List<int>();
                foreach (var group in storedGroups)
                {
                    if (!Contains(group))
                    {
                        ids.Add(group.Id);
                    }
                }

                return ids.Count > 0 ? ids.ToArray() : null;
            }
        }

        public UserGroupCollection(IUser owner, IGroup[] groups)
        {
            this.owner = owner;
            storedGroups = groups;

            AddRange(groups);
        }

        public bool Contains(int groupId)
        {
            return this.Any(g => g.Id == groupId);
        }

        void IGroupCollection.Add(IGroup group)
        {
            // Groups with Id 0, or with an Id already present, are ignored and leave the owner
            // unmodified.
            if (group.Id != 0 && this.All(g => g.Id != group.Id))
            {
                base.Add(group);

                owner.SetAsModified();
            }
        }

        public bool Remove(int groupId)
        {
            if (RemoveAll(g => g.Id == groupId) > 0)
            {
                owner.SetAsModified();
                return true;
            }

            return false;
        }

        bool IGroupCollection.Remove(IGroup group)
        {
            if (RemoveAll(g => g.Id == group.Id) > 0)
            {
                owner.SetAsModified();
                return true;
            }

            return false;
        }

        public void CommitChanges()
        {
            // Makes the current list the new baseline, so both AddedGroups and RemovedGroups
            // return null until the next change.
            this.storedGroups = ToArray();
        }
    }
}
