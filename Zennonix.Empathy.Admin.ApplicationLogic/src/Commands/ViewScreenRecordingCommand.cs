/*
 * Two message-broker handlers for the screen recording menu command. The invoke channel focuses
 * the screen recording document, passing a factory that resolves the view from the kernel. The
 * availability channel shows the command only to users with the Configuration target.
 */
using Ninject;
using Ninject.Core;
using Ninject.Core.Infrastructure;
using Ninject.Extensions.MessageBroker;

using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Services.SecurityClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
	public class ViewScreenRecordingCommand : CommandBase
	{
		[Inject]
		public ICurrentAccess CurrentAccess { get; set; }

		[Subscribe("View.ScreenRecording")]
		public void ViewLocalization(object sender, System.EventArgs e)
		{
			MainPresenter.FocusDocument(() => Kernel.Get<IScreenRecordingView>());
		}
		
		[Subscribe("View.ScreenRecording.Available")]
		public void ViewScreenRecordingAvailable(object sender, CommandAvailableEventArgs e)
		{
			// Only Visible is set here. Enabled keeps the default of CommandAvailableEventArgs,
			// and MainPresenter.RefreshMenu copies both values onto the menu item.
			e.Visible = CurrentAccess.HasTarget(SystemTarget.Configuration);
		}
	}
}
