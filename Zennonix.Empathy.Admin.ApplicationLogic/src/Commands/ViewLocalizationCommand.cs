/*
 * Handles the "View.Localization" messages. The first opens or focuses the localization editor
 * view, which is resolved through the kernel. The second sets the command's visibility from the
 * current user's security targets.
 */
using System;

using Ninject.Core;

using Ninject.Extensions.MessageBroker;

using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;


namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    public class ViewLocalizationCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Subscribe("View.Localization")]
        public void ViewLocalization(object sender, EventArgs e)
        {           
            MainPresenter.FocusDocument<ILocalizationEditorView                   >(() => Kernel.Get<ILocalizationEditorView                   >());
        }

        [Subscribe("View.Localization.Available")]
        public void ViewLocalizationAvailable(object sender, CommandAvailableEventArgs e)
        {
            // There is no super user shortcut here, so visibility depends only on whether the user
            // holds the UserProfiles target.
            e.Visible = CurrentAccess.HasTarget(Services.SecurityClient.SystemTarget.UserProfiles);//security target Profiles is used for localisation...
        }
    }
}
