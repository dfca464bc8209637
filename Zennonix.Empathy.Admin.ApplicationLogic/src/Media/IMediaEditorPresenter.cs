/*
 * Presenter over media categories and their items, with a current category and item, the groups
 * that can be tied to a category, and create, rename, delete and reload operations.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Media
{
    using System;
    using System.Collections.Generic;

    using Zennonix.Empathy.Admin.Data.Configuration;
    using Zennonix.Empathy.Admin.Data.Media;
    using Zennonix.Empathy.Services;
    using Zennonix.Empathy.Services.MediaClient;

    using Ninject.Framework.WinForms;

    public interface IMediaEditorPresenter : IPresenter
    {
        event EventHandler<NotificationEventArgs> MediaItemsChanged;

        IEnumerable<MediaCategory> Categories { get; }
        IEnumerable<IMediaItem> MediaItems { get; }
        IMediaItem CurrentMediaItem { get; set; }
        MediaCategory CurrentCategory { get; set; }

        IEnumerable<IGroup> Groups { get; }
        IEnumerable<MediaCategoryGroup> CategoryGroups { get; set; }

        /// <summary>
        /// Category groups can be set through the property or through SetCategoryGroups, while
        /// GetCategoryGroups returns nothing.
        /// </summary>
        void SetCategoryGroups(IEnumerable<MediaCategoryGroup> groupList);

        void CreateCategory(string categoryName);
        void DeleteCategory();
        void RenameCategory(string newName);
        /// <summary>
        /// Overload that takes a category object instead of a new name.
        /// </summary>
        void RenameCategory(MediaCategory category);
        /// <summary>
        /// The new name comes first and the old name second.
        /// </summary>
        void RenameSubFolders(string newName, string oldName);
        void ReloadMediaItems(string filter);
        void GetCategoryGroups();
        void CreateMediaItem();
        void DeleteMediaItem();
        void RefreshCurrentMediaItem();
        void DeleteMediaItemFile(MediaBaseObject baseObject);
        void ReloadGroups(string filter);
    }
}
