/*
 * Responds to two message-broker topics for the tenant editor: one opens or brings forward the
 * tenant editor document, the other decides whether the command is shown.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    using Ninject.Core;
    using System;
    using Zennonix.Empathy.Admin.Framework;
    using Zennonix.Empathy.Admin.ApplicationLogic.Security;
    using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
    using Ninject.Extensions.MessageBroker;

    public class ViewTenantEditorCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Ninject.Extensions.MessageBroker.Subscribe("View.TenantEditor")]
        public void ViewTenantEditor(object sender, EventArgs e)
        {
            // The view is passed as a factory, so when the kernel resolves it is up to
            // FocusDocument.
            MainPresenter.FocusDocument(() => Kernel.Get<ITenantEditorView>());
        }

        [Ninject.Extensions.MessageBroker.Subscribe("View.TenantEditor.Available")]
        public void ViewTenantEditorAvailable(object sender, CommandAvailableEventArgs e)
        {
            // Unlike the role editor, visibility rests on the super-user flag and not on any
            // system target.
            e.Visible = CurrentAccess.IsSuperUser;
        }
    }
}
