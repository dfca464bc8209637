/*
 * Opens the WhatsApp configuration view on "View.WhatsAppConfiguration" and, on
 * "View.WhatsAppConfiguration.Available", sets the command's visibility from the current user's
 * access, so both topics must use these exact strings.
 */
using System;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    public class ViewWhatsAppConfigurationCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Subscribe("View.WhatsAppConfiguration")]
        public void ViewWhatsAppConfiguration(object sender, EventArgs e)
        {
            // Kernel.Get only runs if FocusDocument invokes the factory lambda.
            MainPresenter.FocusDocument(() => Kernel.Get<IWhatsAppConfigurationView>());
        }

        [Subscribe("View.WhatsAppConfiguration.Available")]
        public void ViewWhatsAppConfigurationAvailable(object sender, CommandAvailableEventArgs e)
        {
            // Visible is true only when CurrentAccess holds the ViewWhatsAppConfiguration target.
            e.Visible = CurrentAccess.HasTarget(SystemTarget.ViewWhatsAppConfiguration);
        }
    }
}
