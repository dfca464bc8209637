using System;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.SecurityClient;
using Ninject.Core.Infrastructure;
using Ninject.Extensions.MessageBroker;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    /// <summary>
    /// Represents a command to view the agenda editor in the main document panel
    /// </summary>
    public class ViewAgendaEditorCommand : CommandBase
    {
        #region Injectable properties

        [Ninject.Core.Inject]
        public ICurrentAccess CurrentAccess { get; set; }
        #endregion

        /// <summary>
        /// Occurs when the command is executed
        /// </summary>
        [Subscribe("View.AgendaEditor")]
        public void ViewAgendaEditor(object sender, EventArgs e)
        {
            // The factory lets FocusDocument create the view only when one is not already open.
            this.MainPresenter.FocusDocument<IAgendaEditorView>(() => Kernel.Get<IAgendaEditorView>());
        }

        /// <summary>
        /// Occurs when the command availability must be determined
        /// </summary>
        [Subscribe("View.AgendaEditor.Available")]
        public void ViewAgendaEditorAvailable(object sender, CommandAvailableEventArgs e)
        {
            // Visibility depends only on the AgendaEditor target right; unlike the waiting-time
            // command, it does not require a selected tenant.
            e.Visible = CurrentAccess.HasTarget(SystemTarget.AgendaEditor);
        }
    }
}
