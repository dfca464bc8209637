/*
 * A list of groups that remembers the groups it was created with, so an editor can change
 * membership and then ask which group ids were added or removed. Adds and removes through
 * IGroupCollection match by Id and ignore duplicate ids, while the added and removed diffs compare
 * the group objects themselves against the stored array. CommitChanges makes the current contents
 * the new baseline, so both diffs return null until the next edit.
 */
using System.Collections.Generic;
using System.Linq;

using IGroup = Zennonix.Empathy.Admin.Data.Configuration.IGroup;
using IGroupCollection = Zennonix.Empathy.Admin.Data.Configuration.IGroupCollection;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public class GroupCollection : List<IGroup>, IGroupCollection
    {
        /// <summary>
        /// Baseline for the diffs: first the caller's array, later a fresh copy taken by
        /// CommitChanges.
        /// </summary>
        private IGroup[] storedGroups;

        public int[] AddedGroups
        {
            get
            {
                var added = new List<int>();
                foreach (var group in this)
                {
                    // Array.IndexOf uses Equals, so a group object that differs from the stored
                    // one counts as added even when its Id was already stored.
                    if (System.Array.IndexOf(storedGroups, group) < 0)
                        added.Add(group.Id);
                }
                // No additions gives null rather than an empty array, so callers must check for
                // null.
                return (added.Count > 0) ? added.ToArray() : null;
            }
        }

        public int[] RemovedGroups
        {
            get
            {
                var removed = new List<int>();
                foreach (var group in storedGroups)
                {
                    // This is List.Contains(IGroup), the equality-based overload, not the
                    // Contains(int) id lookup below.
                    if (!Contains(group))
                        removed.Add(group.Id);
                }
                return (removed.Count > 0) ? removed.ToArray() : null;
            }
        }

        public GroupCollection(IGroup[] groups)
        {
            storedGroups = groups;
            // AddRange copies the elements, so later edits to the list leave storedGroups
            // unchanged until CommitChanges.
            AddRange(groups);
        }

        public bool Contains(int groupId)
        {
            foreach (var group in this)
            {
                if (group.Id == groupId)
                    return true;
            }
            return false;
        }

        void IGroupCollection.Add(IGroup group)
        {
            // A group whose Id is already present is silently ignored, which keeps ids unique.
            if (this.All(g => g.Id != group.Id))
                base.Add(group);
        }

        public bool Remove(int groupId)
        {
            return (RemoveAll(g => g.Id == groupId) > 0);
        }

        bool IGroupCollection.Remove(IGroup group)
        {
            // Removes every entry with the same Id, not only the given instance.
            return (RemoveAll(g => g.Id == group.Id) > 0);
        }

        public void CommitChanges()
        {
            storedGroups = ToArray();
        }
    }
}
