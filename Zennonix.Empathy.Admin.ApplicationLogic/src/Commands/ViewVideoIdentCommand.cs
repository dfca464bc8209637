/*
 * Handles the "View.VideoIdent" messages. One handler focuses the video identification view, which
 * is built by the kernel on request. The other makes the command visible only to users who hold
 * the VideoIdent module target.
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
    public class ViewVideoIdentCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Subscribe("View.VideoIdent")]
        public void ViewVideoIdent(object sender, EventArgs e)
        {           
            MainPresenter.FocusDocument<IVideoIdentView                   >(() => Kernel.Get<IVideoIdentView                   >());
        }

        [Subscribe("View.VideoIdent.Available")]
        public void ViewVideoIdentAvailable(object sender, CommandAvailableEventArgs e)
        {
            // Super users get no special case here, so the ModuleVideoIdent target is the only
            // condition.
            e.Visible = CurrentAccess.HasTarget(SystemTarget.ModuleVideoIdent);
        }
    }
}
