/*
 * Handles the two "View.ChatTranscript" broker messages. One handler brings the chat transcript
 * configuration view into focus, passing a factory that resolves the view from the kernel. The
 * other decides whether the command is visible.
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
    public class ViewChatTranscriptConfigurationCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Subscribe("View.ChatTranscript")]
        public void ViewChatTranscriptConfiguration(object sender, EventArgs e)
        {           
            MainPresenter.FocusDocument<IChatTranscriptConfigurationView                   >(() => Kernel.Get<IChatTranscriptConfigurationView                   >());
        }

        [Subscribe("View.ChatTranscript.Available")]
        public void ViewChatTranscriptConfigurationAvailable(object sender, CommandAvailableEventArgs e)
        {
            // Super users see the command whatever their targets. Any other user needs the
            // ArchiveChatTranscripts target.
            e.Visible = CurrentAccess.IsSuperUser || CurrentAccess.HasTarget(SystemTarget.ArchiveChatTranscripts);
        }
    }
}
