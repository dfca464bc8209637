/*
 * A factory that maps media item types to registered control types, creates a control per media
 * item, and takes controls back through Release.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Media
{
    using System;
    using System.Windows.Forms;

    using Zennonix.Empathy.Admin.Data.Media;
    using Zennonix.Empathy.Services.MediaClient;

    public interface IMediaControlCreator
    {
        event EventHandler ContentUpdated;

        void Register(MediaItemType mediaType, Type controlType);

        Control Create(IMediaItem mediaItem);
        void Release(Control control);
    }
}
