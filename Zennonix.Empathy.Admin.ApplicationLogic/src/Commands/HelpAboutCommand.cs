/*
 * Handles the "Help.About" message. Holding Shift shows a timing report written by
 * Performance.LogAll and handed to IUserInteraction; otherwise the splash view is shown as a modal
 * dialog.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Ninject.Core.Infrastructure;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.Framework;
using SoldeNex.Net.Core;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
	public class HelpAboutCommand : CommandBase
	{
        /// <summary>
        /// Uses equality, not a flag test, so Shift held together with Ctrl or Alt counts as not
        /// pressed.
        /// </summary>
        public virtual bool IsShiftPressed { get { return (Control.ModifierKeys == Keys.Shift); } }
		
        [Subscribe("Help.About")]
		public void HelpAbout(object sender, EventArgs e)
		{
            if(IsShiftPressed)
                ShowPerformanceReport();
            else
                ShowSplashScreen();
		}

        private void ShowSplashScreen()
        {
            ISplashView view = Kernel.Get<ISplashView>();
            view.ShowDialog();
            // The view goes back to the kernel only after ShowDialog returns.
            Kernel.Release(view);
        }
        
        private void ShowPerformanceReport()
        {
            using (StringWriter sw = new StringWriter(CultureInfo.InvariantCulture))
            {
                // Each line left-aligns the entry name in 32 characters, then gives the call
                // count, total seconds and seconds per call, separated by tabs.
                Performance.LogAll(sw, "{0,-32}\t{1} calls\t{2} s\t{3} s/call");
                // Delivered inside the using block, while the writer is still open.
                Kernel.Get<IUserInteraction>().Deliver("PerformanceReport", sw);
            }
        }
	}
}
