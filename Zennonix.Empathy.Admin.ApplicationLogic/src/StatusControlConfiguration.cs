/*
 * Holds the status strip's text label and progress bar as settable ToolStrip items.
 */
using System.Windows.Forms;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
	public class StatusControlConfiguration
	{
		public ToolStripItem TextLabel { get; set; }

		public ToolStripProgressBar ProgressBar { get; set; }
	}
}
