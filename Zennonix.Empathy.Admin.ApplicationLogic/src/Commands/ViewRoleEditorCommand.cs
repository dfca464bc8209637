/*
 * Responds to two message-broker topics for the role editor: one opens or brings forward the role
 * editor document, the other decides whether the command is shown at all.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    using Ninject.Core;
    using System;
    using Zennonix.Empathy.Admin.Framework;
    using Zennonix.Empathy.Admin.ApplicationLogic.Security;
    using Ninject.Extensions.MessageBroker;
    using Zennonix.Empathy.Services.SecurityClient;

    public class ViewRoleEditorCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Ninject.Extensions.MessageBroker.Subscribe("View.RoleEditor")]
        public void ViewRoleEditor(object sender, EventArgs e)
        {
            // The view is handed over as a factory, so resolving it from the kernel is left to
            // FocusDocument.
            MainPresenter.FocusDocument(() => Kernel.Get<IRoleEditorView>());
        }

        [Ninject.Extensions.MessageBroker.Subscribe("View.RoleEditor.Available")]
        public void ViewRoleEditorAvailable(object sender, CommandAvailableEventArgs e)
        {
            // The command is visible only when the current access includes the SRSRoles_Workspace
            // system target; otherwise it stays hidden.
            e.Visible = CurrentAccess.HasTarget(SystemTarget.SRSRoles_Workspace);
        }
    }
}
