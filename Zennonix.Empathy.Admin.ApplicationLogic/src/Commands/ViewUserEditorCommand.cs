/*
 * Works like the module editor command, but for the user editor. The "View.UserEditor" message
 * focuses a kernel-resolved user editor document, and the ".Available" query shows the command
 * only when the current access includes the Users target.
 */
using System;

using Ninject.Core;
using Ninject.Extensions.MessageBroker;

using Zennonix.Empathy.Services.SecurityClient;

using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    public class ViewUserEditorCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Subscribe("View.UserEditor")]
        public void ViewUserEditor(object sender, EventArgs e)
        {
            MainPresenter.FocusDocument(() => Kernel.Get<IUserEditorView>());
        }

        [Subscribe("View.UserEditor.Available")]
        public void ViewUserEditorAvailable(object sender, CommandAvailableEventArgs e)
        {
            // Without the Users target the command is hidden; nothing else about it is changed
            // here.
            e.Visible = CurrentAccess.HasTarget(SystemTarget.Users);
        }
    }
}
