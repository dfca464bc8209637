/*
 * Responds to the "View.ModuleEditor" broker message by bringing the module editor document
 * forward. It also answers the matching ".Available" query by showing the command only when the
 * current access includes the tenant properties target.
 */
using System;

using Ninject.Core;
using Ninject.Extensions.MessageBroker;

using Zennonix.Empathy.Services.SecurityClient;

using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    public class ViewModuleEditorCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Subscribe("View.ModuleEditor")]
        public void ViewServerConfiguration(object sender, EventArgs e)
        {
            // The view is passed as a factory, so whether a new editor is resolved from the kernel
            // is left to FocusDocument.
            MainPresenter.FocusDocument(() => Kernel.Get<IModuleEditorView>());
        }

        [Subscribe("View.ModuleEditor.Available")]
        public void ViewServerConfigurationAvailable(object sender, CommandAvailableEventArgs e)
        {
            // Only Visible is assigned, so availability is expressed by hiding the command.
            e.Visible = CurrentAccess.HasTarget(SystemTarget.TenantProps);
        }
    }
}
