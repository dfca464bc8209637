/*
 * Binds two message-broker topics to the reported-abuse view: one opens or focuses that document,
 * and the other decides whether its menu entry is visible.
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
    /// <summary>
    /// Opens the list of reported abuse of the selected tenant.
    /// </summary>
    public class ViewReportedAbuseCommand : CommandBase
    {
        /// <summary>
        /// Filled in by Ninject after construction; the Available handler reads it.
        /// </summary>
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Subscribe("View.ReportedAbuse")]
        public void ViewReportedAbuse(object sender, EventArgs e)
        {
            // The view is passed as a factory, so the kernel resolves it only when FocusDocument
            // invokes the lambda.
            MainPresenter.FocusDocument(() => Kernel.Get<IReportedAbuseView>());
        }

        [Subscribe("View.ReportedAbuse.Available")]
        public void ViewReportedAbuseAvailable(object sender, CommandAvailableEventArgs e)
        {
            // The same rule as the system usage report.
            e.Visible = CurrentAccess.HasTarget(SystemTarget.System) || CurrentAccess.HasTarget(SystemTarget.SystemUsageReport);
        }
    }
}
