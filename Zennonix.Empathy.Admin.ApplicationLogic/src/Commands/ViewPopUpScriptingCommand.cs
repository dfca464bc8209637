/*
 * Opens the pop-up scripting rule view on the "View.PopUpScripting" topic and, on the matching
 * "Available" topic, shows the command only when the current access includes the pop-up scripting
 * target.
 */
using System;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.SecurityClient;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    public class ViewPopUpScriptingCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess
        {
            get;
            set;
        }

        [Subscribe("View.PopUpScripting")]
        public void ViewPopUpScripting(object sender, EventArgs e)
        {
            // Passes a factory rather than a view, so the kernel builds the view only when
            // FocusDocument invokes the lambda.
            MainPresenter.FocusDocument(() => Kernel.Get<IPopupRuleView>());
        }

        [Subscribe("View.PopUpScripting.Available")]
        public void ViewPopUpScriptingAvailable(object sender, CommandAvailableEventArgs e)
        {
            e.Visible = CurrentAccess.HasTarget(SystemTarget.PopupScripting);
        }
    }
}
