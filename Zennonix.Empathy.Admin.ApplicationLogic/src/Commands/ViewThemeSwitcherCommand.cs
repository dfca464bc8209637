/*
 * Handles "View.ThemeSwitcher" by focusing the theme switcher view, and
 * "View.ThemeSwitcher.Available" by showing or hiding that command according to the current user's
 * targets.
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
    public class ViewThemeSwitcherCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Subscribe("View.ThemeSwitcher")]
        public void ViewThemeSwitcher(object sender, EventArgs e)
        {
            // The lambda defers resolving the view from the kernel until FocusDocument calls it.
            MainPresenter.FocusDocument(() => Kernel.Get<IThemeSwitcherView>());
        }

        [Subscribe("View.ThemeSwitcher.Available")]
        public void ViewThemeSwitcherAvailable(object sender, CommandAvailableEventArgs e)
        {
            // A user without the ViewThemeSwitcher target gets the command hidden.
            e.Visible = CurrentAccess.HasTarget(SystemTarget.ViewThemeSwitcher);
        }
    }
}
