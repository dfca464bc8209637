/*
 * Declares a trailer editor presenter for one tenant: service handles, trailer and trailer video
 * category ids, and the groups, with the current one picked by a hash string. Its media members
 * cover loading and deleting waiting videos and the trailer video, and assigning or deleting a
 * waiting image.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    using System.Collections.Generic;

    using Zennonix.Empathy.Admin.ApplicationLogic.Media;
    using Zennonix.Empathy.Admin.Data.Configuration;
    using Zennonix.Empathy.Admin.Data.Media;
    using Zennonix.Empathy.Admin.Framework;
    using Zennonix.Empathy.Services;

    using Ninject.Framework.WinForms;

    public interface ITrailerEditorPresenter : IPresenter
    {
        void Reload();
        
        IConfigurationService ConfigurationService { get; }
        ITenantRepository TenantRepository { get; }
        IUserInteraction UserInteraction { get; }
        IExceptionHandler ExceptionHandler { get; }
        IApplicationContext ApplicationContext { get; }
        IMediaService MediaService { get; }

        int TenantId { get; }
        int TrailerCategoryId { get; set; }
        int TrailerVideoCategoryId { get; set; }

        IEnumerable<IGroup> Groups { get; }
        string CurrentGroupHash { get; set; }

        void AssignWaitingImage(IMediaDetails mediaDetails);
        string GetMediaItemName(string type);

        /// <summary>
        /// Waiting videos come back keyed by an int, so callers look them up by key instead of by
        /// position.
        /// </summary>
        Dictionary<int, IMediaItem> LoadWaitingVideos();
        IMediaItem LoadTrailerVideo();

        void DeleteWaitingVideos(IEnumerable<IMediaItem> videos);
        void DeleteTrailerVideo(IEnumerable<IMediaItem> videos);
        void DeleteWaitingImageMediaItem();
    }
}
