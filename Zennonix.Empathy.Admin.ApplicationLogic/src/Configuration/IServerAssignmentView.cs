/*
 * View that receives the IServer sequence in a single Show call.
 */
using System.Collections.Generic;

using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface IServerAssignmentView
    {
        void Show(IEnumerable<IServer> servers);
    }
}
