/*
 * Opens the server configuration document when the "View.ServerConfiguration" message arrives. It
 * answers the matching availability message by showing the command only to users whose current
 * access includes the service configuration target.
 */
using Ninject.Extensions.MessageBroker;
using Ninject.Core;
using System;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.SecurityClient;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    public class ViewServerConfigurationCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Subscribe("View.ServerConfiguration")]
        public void ViewServerConfiguration(object sender, EventArgs e)
        {
            MainPresenter.FocusDocument(() => Kernel.Get<IServerConfigurationView>());
        }

        [Subscribe("View.ServerConfiguration.Available")]
        public void ViewServerConfigurationAvailable(object sender, CommandAvailableEventArgs e)
        {
            // Only visibility is set here, from the current access at the moment the availability
            // message is asked.
            e.Visible = CurrentAccess.HasTarget(SystemTarget.ServiceConfiguration);
        }

    }
}
