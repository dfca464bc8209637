/*
 * Handles the View.Security message topics: one handler opens or focuses the security document,
 * and the other decides whether that command is shown.
 */
using System;
using Ninject.Core;
using Ninject.Core.Infrastructure;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
	public class ViewSecurityCommand : CommandBase
	{
		[Inject]
		public ICurrentAccess CurrentAccess { get; set; }

			[Subscribe("View.Security")]
		public void ViewSecurity(object sender, EventArgs e)
		{
			MainPresenter.FocusDocument<ISecurityView>(() => Kernel.Get<ISecurityView>());
		}

		[Subscribe("View.Security.Available")]
		public void ViewSecurityAvailable(object sender, CommandAvailableEventArgs e)
		{
			// The command is visible to super users and to users holding the System target;
			// everyone else does not see it.
			e.Visible = CurrentAccess.IsSuperUser || CurrentAccess.HasTarget(SystemTarget.System);
		}
	}
}
