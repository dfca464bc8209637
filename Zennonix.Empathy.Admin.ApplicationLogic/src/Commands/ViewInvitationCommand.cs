/*
 * Answers two message-broker topics: "View.Invitation" brings the invitation editor forward, and
 * "View.Invitation.Available" decides whether that command is shown for the current user's access
 * rights.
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
    public class ViewInvitationCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Subscribe("View.Invitation")]
        public void ViewInvitation(object sender, EventArgs e)
        {
            // Kernel.Get runs only when FocusDocument invokes the lambda, not when this handler is
            // entered.
            MainPresenter.FocusDocument(() => Kernel.Get<IInvitationEditorView>());
        }

        [Subscribe("View.Invitation.Available")]
        public void ViewInvitationAvailable(object sender, CommandAvailableEventArgs e)
        {
            e.Visible = CurrentAccess.HasTarget(SystemTarget.ViewInvitation);
        }
    }
}
