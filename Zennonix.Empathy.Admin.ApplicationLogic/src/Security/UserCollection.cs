/*
 * A user list that remembers the array it was built from, so that AddedUsers and RemovedUsers
 * report the ids that differ from that snapshot until CommitChanges makes the current contents the
 * new snapshot.
 */
using System;
using System.Collections.Generic;
using Zennonix.Empathy.Admin.Data.Security;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    internal class UserCollection : List<IUser>, IUserCollection
    {
        private IUser[] storedUsers;

        public int[] AddedUsers
        {
            get
            {
                var added = new List<int>();
                foreach (var user in this)
                {
                    // Matches by the objects' equality, not by comparing Id values.
                    if (Array.IndexOf(storedUsers, user) < 0)
                        added.Add(user.Id);
                }
                // When nothing differs the result is null, not an empty array; RemovedUsers does
                // the same.
                return added.Count == 0 ? null : added.ToArray();
            }
        }

        public int[] RemovedUsers
        {
            get
            {
                var removed = new List<int>();
                foreach (var storedUser in storedUsers)
                {
                    if (!Contains(storedUser))
                        removed.Add(storedUser.Id);
                }
                return removed.Count == 0 ? null : removed.ToArray();
            }
        }

        public UserCollection(IUser[] users)
        {
            storedUsers = users;
            AddRange(users);
        }

        public bool Contains(int userId)
        {
            foreach (var user in this)
            {
                if (user.Id == userId)
                    return true;
            }
            return false;
        }

        void IUserCollection.Add(IUser user)
        {
            Add(user);
        }

        /// <summary>
        /// Removes only the first user with that Id, and returning at once avoids further
        /// enumeration of the changed list.
        /// </summary>
        public bool Remove(int userId)
        {
            foreach (var user in this)
            {
                if (user.Id == userId)
                {
                    Remove(user);
                    return true;
                }
            }
            return false;
        }

        bool IUserCollection.Remove(IUser user)
        {
            if (Remove(user))
                return true;
            return false;
        }

        public void CommitChanges()
        {
            // After this, AddedUsers and RemovedUsers return null until the list changes again.
            storedUsers = ToArray();
        }
    }
}
