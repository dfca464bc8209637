/*
 * Like the role and user sets, but it holds SystemTarget values directly, so added and removed
 * entries are arrays of targets rather than ids.
 */
using System;
using System.Collections.Generic;

using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Admin.Data.Security
{
    public interface IRoleTargetCollection : IEnumerable<SystemTarget>
    {
        SystemTarget[] AddedTargets { get; }
        SystemTarget[] RemovedTargets { get; }
        Boolean Contains(SystemTarget target);
        void Add(SystemTarget target);
        Boolean Remove(SystemTarget target);
        void CommitChanges();
    }
}
