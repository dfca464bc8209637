using Ninject.Extensions.MessageBroker;
using Ninject.Core;
using System;
using Zennonix.Empathy.Admin.ApplicationLogic.Media;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services.SecurityClient;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Commands
{
    /// <summary>
    /// Command that opens the media library document.
    /// </summary>
    public class ViewMediaEditorCommand : CommandBase
    {
        [Inject]
        public ICurrentAccess CurrentAccess { get; set; }

        [Subscribe("View.MediaEditor")]
        public void ViewMediaEditor(object sender, EventArgs e)
        {
            MainPresenter.FocusDocument(() => Kernel.Get<IMediaEditorView>());
        }

        [Subscribe("View.MediaEditor.Available")]
        public void ViewMediaEditorAvailable(object sender, CommandAvailableEventArgs e)
        {
            // Like the static content editor, the library is shown only to users who have the
            // ResourceKey target.
            e.Visible = CurrentAccess.HasTarget(SystemTarget.ResourceKey);
        }
    }
}
