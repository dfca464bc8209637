/*
 * Presenter that lists groups and reads or writes an int queue size for each group, keyed by group
 * id.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IQueueSizePresenter : Ninject.Framework.WinForms.IPresenter
    {
        IEnumerable<IGroup> Groups { get; }

        int GetQueueSize(int groupId);
        void SaveQueueSize(int groupId, int queueSize);
    }
}
