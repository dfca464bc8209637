/*
 * Opens the portal editor on the "View.PortalEditor" message and shows that command only to super
 * users.
 */
using System;
using Ninject.Core;
using Ninject.Core.Infrastructure;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    public class ViewPortalEditorCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Subscribe("View.PortalEditor")]
        public void ViewPortalEditor(object sender, EventArgs e)
        {
            // A factory is passed instead of a view, which leaves it to FocusDocument whether a
            // new view is created.
            MainPresenter.FocusDocument(() => Kernel.Get<IPortalEditorView>());
        }

        [Subscribe("View.PortalEditor.Available")]
        public void ViewPortalEditorAvailable(object sender, CommandAvailableEventArgs e)
        {
            // Answers the availability query through Visible, so other users do not see the
            // command at all.
            e.Visible = CurrentAccess.IsSuperUser;
        }
    }
}
