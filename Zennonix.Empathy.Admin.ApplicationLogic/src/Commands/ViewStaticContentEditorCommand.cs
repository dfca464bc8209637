/*
 * Opens the static content editor document when the "View.StaticContentEditor" message arrives. It
 * answers the matching availability message by showing the command only to users whose current
 * access includes the resource key target.
 */
using Ninject.Extensions.MessageBroker;
using Ninject.Core;
using System;
using Zennonix.Empathy.Admin.ApplicationLogic.Media;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.SecurityClient;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    public class ViewStaticContentEditorCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Subscribe("View.StaticContentEditor")]
        public void ViewStaticContentEditor(object sender, EventArgs e)
        {
            MainPresenter.FocusDocument(() => Kernel.Get<IStaticContentEditorView>());
        }

        [Subscribe("View.StaticContentEditor.Available")]
        public void ViewStaticContentEditorAvailable(object sender, CommandAvailableEventArgs e)
        {
            // Visibility depends on the resource key target, not on a target named after the
            // editor.
            e.Visible = CurrentAccess.HasTarget(SystemTarget.ResourceKey);
        }

    }
}
