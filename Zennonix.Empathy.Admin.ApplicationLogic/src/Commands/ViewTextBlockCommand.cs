/*
 * Brings the text block view forward on "View.TextBlock", and on "View.TextBlock.Available"
 * reports whether that command should be visible.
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
    public class ViewTextBlockCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Subscribe("View.TextBlock")]
        public void ViewTextBlock(object sender, EventArgs e)
        {
            MainPresenter.FocusDocument(() => Kernel.Get<ITextBlockView>());
        }

        [Subscribe("View.TextBlock.Available")]
        public void ViewTextBlockAvailable(object sender, CommandAvailableEventArgs e)
        {
            // Visibility depends only on whether CurrentAccess grants the ViewTextBlock target, so
            // CurrentAccess must be injected before the broker delivers this message.
            e.Visible = CurrentAccess.HasTarget(SystemTarget.ViewTextBlock);
        }
    }
}
