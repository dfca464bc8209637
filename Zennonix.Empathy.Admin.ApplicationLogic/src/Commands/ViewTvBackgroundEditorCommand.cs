/*
 * Handles the "View.TvBackgroundEditor" messages. One handler focuses the TV background editor
 * view, resolving it from the kernel. The other combines the user's rights with a tenant feature
 * licence to decide whether the command is visible.
 */
using System;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    public class ViewTvBackgroundEditorCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }
        
        /// <summary>
        /// This is used only for the licence check in the availability handler.
        /// </summary>
        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Subscribe("View.TvBackgroundEditor")]
        public void ViewTvBackgroundEditor(object sender, EventArgs e)
        {           
            MainPresenter.FocusDocument<ITvBackgroundEditorView                   >(() => Kernel.Get<ITvBackgroundEditorView                   >());
        }

        [Subscribe("View.TvBackgroundEditor.Available")]
        public void ViewTvBackgroundEditorAvailable(object sender, CommandAvailableEventArgs e)
        {
            // Because && binds tighter than ||, both branches require the Operative target, so
            // without it the command stays hidden. For example, a read-only super user holding
            // Operative sees it with no licence, while an ordinary user holding Operative also
            // needs the TvBackground licence.
            e.Visible = (CurrentAccess.IsSuperUser || CurrentAccess.IsReadOnlySuperUser) && CurrentAccess.HasTarget(SystemTarget.Operative) ||         //operative superuser has right by default
                         CurrentAccess.HasTarget(SystemTarget.Operative) && TenantRepository.HasFeatureLicense(LicenseType.TvBackground);       //non superuser need specific admintool right for this and licence
        }
    }
}
