using System;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.ApplicationLogic;
using Zennonix.Empathy.Admin.ApplicationLogic.Commands;

namespace Zennonix.Empathy.Admin.Commands
{
	public class ViewLogCommand : CommandBase
	{
		/// <summary>
		/// Shows or hides the client log window.
		/// </summary>
		[Subscribe("View.Log")]
		public void ViewLog(object sender, EventArgs e)
		{
			MainPresenter.ToggleVisibility(MainFormComponent.Log);
		}
	}
}
