using System;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.ApplicationLogic.Commands;

namespace Zennonix.Empathy.Admin.Commands
{
	public class FileExitCommand : CommandBase
	{
		/// <summary>
		/// Closes the main form, which ends the program; a failed connection sends this too.
		/// </summary>
		[Subscribe("File.Exit")]
		public void FileExit(object sender, EventArgs e)
		{
			ApplicationContext.CloseMainForm();
		}
	}
}
