/*
 * Answers the "View.Routing" messages. It focuses the routing view, resolving it from the kernel
 * through the factory handed to FocusDocument, and shows the command only to users with the
 * routing target.
 */
using System;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    public class ViewRoutingCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        /// <summary>
        /// The method name says server configuration, but this handler is bound to "View.Routing"
        /// and opens IRoutingView.
        /// </summary>
        [Subscribe("View.Routing")]
        public void ViewServerConfiguration(object sender, EventArgs e)
        {           
            MainPresenter.FocusDocument<IRoutingView                   >(() => Kernel.Get<IRoutingView                   >());
        }

        [Subscribe("View.Routing.Available")]
        public void ViewServerConfigurationAvailable(object sender, CommandAvailableEventArgs e)
        {
            // Only the ModuleRouting target counts, and super user status is not checked.
            e.Visible = CurrentAccess.HasTarget(SystemTarget.ModuleRouting);
        }
    }
}
