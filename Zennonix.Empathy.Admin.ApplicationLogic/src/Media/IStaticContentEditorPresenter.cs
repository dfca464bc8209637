/*
 * Presenter over the media items of one static category, with a base URL, a current item, a
 * filtered reload and a delete that takes no argument.
 */
using System.Collections.Generic;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.Data.Media;
using Zennonix.Empathy.Services.MediaClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Media
{
    public interface IStaticContentEditorPresenter : IPresenter
    {
        string BaseUrl { get; }

        MediaCategory StaticCategory { get; }
        IList<IMediaItem> MediaItems { get; }
        IMediaItem CurrentMediaItem { get; set; }

        void ReloadMediaItems(string filter);
        void DeleteMediaItem();

    }
}
