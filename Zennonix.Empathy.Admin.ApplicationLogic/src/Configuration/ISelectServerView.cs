/*
 * Server picker dialog that takes candidate IServer values, opens without an owner window and
 * exposes SelectedServer.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Zennonix.Empathy.Admin.Data.Configuration;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    public interface ISelectServerView
    {
        IServer SelectedServer { get; }

        void SetAvailableServers(IEnumerable<IServer> servers);

        DialogResult ShowDialog();
    }
}
