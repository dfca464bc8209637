/*
 * Event data that lets handlers disable or hide a command; both flags start true, so an untouched
 * command stays available.
 */
using System;

namespace Zennonix.Empathy.Admin.Framework
{
	public class CommandAvailableEventArgs : EventArgs
	{
		public bool Enabled { get; set; }
		public bool Visible { get; set; }

		public CommandAvailableEventArgs()
		{
			this.Enabled = true;
			this.Visible = true;
		}
	}
}
