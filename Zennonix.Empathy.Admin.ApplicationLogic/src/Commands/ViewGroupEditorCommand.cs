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
    /// Opens the group editor; the menu entry is shown to users with access to the Users target.
    /// </summary>
    public class ViewGroupEditorCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Subscribe("View.GroupEditor")]
        public void ViewGroupEditor(object sender, EventArgs e)
        {
            MainPresenter.FocusDocument(() => Kernel.Get<IGroupEditorView>());
        }

        [Subscribe("View.GroupEditor.Available")]
        public void ViewGroupEditorAvailable(object sender, CommandAvailableEventArgs e)
        {
            e.Visible = CurrentAccess.HasTarget(SystemTarget.Users);
        }
    }
}
