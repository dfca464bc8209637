using System;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Services.SecurityClient;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Admin.ApplicationLogic.Reporting;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    /// <summary>
    /// Command used to launch the System Usage report browser
    /// </summary>
    public class ViewSystemUsageCommand : CommandBase
    {
        #region Dependency properties
        /// <summary>
        /// Provides information about the currently logged in user
        /// </summary>
        [Inject]
        public ICurrentAccess CurrentAccess
        {
            get;
            set;
        }
        #endregion






        #region Message subscriptions
        /// <summary>
        /// Views the system usage.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        [Subscribe("View.SystemUsage")]
        public void ViewSystemUsage(object sender, EventArgs e)
        {
            // The factory lambda runs inside FocusDocument, which controls whether a new view is
            // created; it is not run here, so a view is resolved from the kernel only when
            // FocusDocument calls it.
            MainPresenter.FocusDocument<ISystemUsageView>(() => Kernel.Get<ISystemUsageView>());
        }

        /// <summary>
        /// Determines whether the system usage report is available to the current user.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Zennonix.Empathy.Admin.Framework.CommandAvailableEventArgs"/> instance containing the event data.</param>
        [Subscribe("View.SystemUsage.Available")]
        public void ViewSystemUsageAvailable(object sender, CommandAvailableEventArgs e)
        {
            // Either target is enough: holders of the general System target see the report without
            // being granted SystemUsageReport separately. Only Visible is set, so other fields of
            // the event args keep the values the broadcaster gave them.
            e.Visible = CurrentAccess.HasTarget(SystemTarget.System) || CurrentAccess.HasTarget(SystemTarget.SystemUsageReport);
        }
        #endregion
    }
}
