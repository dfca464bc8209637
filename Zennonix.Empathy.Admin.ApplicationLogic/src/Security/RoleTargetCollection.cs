using System;
using System.Collections.Generic;
using Zennonix.Empathy.Admin.Data.Security;
using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Security
{
    /// <summary>
    /// Live target list of one role that remembers the targets last committed, so added and
    /// removed targets can be worked out before saving.
    /// </summary>
    public class RoleTargetCollection : List<SystemTarget>, IRoleTargetCollection
    {
        private readonly IRole owner;
        private SystemTarget[] storedTargets;

        /// <summary>
        /// Null, not empty, when nothing was added.
        /// </summary>
        public SystemTarget[] AddedTargets
        {
            get
            {
                var added = new List<SystemTarget>();
                foreach (var target in this)
                {
                    if (Array.IndexOf(storedTargets, target) < 0 && !added.Contains(target))
                        added.Add(target);
                }
                return added.Count == 0 ? null : added.ToArray();
            }
        }

        /// <summary>
        /// Null when nothing was removed.
        /// </summary>
        public SystemTarget[] RemovedTargets
        {
            get
            {
                var removed = new List<SystemTarget>();
                foreach (var storedTarget in storedTargets)
                {
                    if (!Contains(storedTarget) && !removed.Contains(storedTarget))
                        removed.Add(storedTarget);
                }
                return removed.Count == 0 ? null : removed.ToArray();
            }
        }

        public RoleTargetCollection(IRole owner, SystemTarget[] targets)
        {
            this.owner = owner;
            storedTargets = targets;
            AddRange(targets);
        }

        /// <summary>
        /// A target already present is not added twice, so the owner is only marked modified on a
        /// real change.
        /// </summary>
        void IRoleTargetCollection.Add(SystemTarget target)
        {
            if (!Contains(target))
            {
                Add(target);
                owner.SetAsModified();
            }
        }

        bool IRoleTargetCollection.Remove(SystemTarget target)
        {
            if (RemoveAll(t => t == target) > 0)
            {
                owner.SetAsModified();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Makes the current contents the new baseline, so both diff properties return null until
        /// the next change.
        /// </summary>
        public void CommitChanges()
        {
            storedTargets = ToArray();
        }
    }
}
