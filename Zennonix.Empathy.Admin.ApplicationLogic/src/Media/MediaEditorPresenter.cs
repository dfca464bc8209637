/*
 * Presents media categories, media items and their files to an editor view, loading and saving
 * everything through the injected media service. Data is loaded when the view connects and again
 * on a Tenant.Changed message. CurrentCategory decides which items and category groups are loaded,
 * and CurrentMediaItem decides whose files are fetched. Switching CurrentMediaItem is the only
 * place where a modified item's name and description are written back, so setting it, as
 * ReloadMediaItems and CreateMediaItem do, also flushes pending edits. The view is told to redraw
 * through UpdateCategories and UpdateMediaItems.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Media
{
    using Configuration;
    using Data.Configuration;
    using Data.Media;
    using Framework;
    using ITenantRepository = Configuration.ITenantRepository;

    using Ninject;
    using Ninject.Core;
    using Ninject.Extensions.MessageBroker;
    using Ninject.Framework.WinForms;
    using Services;
    using Services.MediaClient;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    internal class MediaEditorPresenter : PresenterBase<IMediaEditorView>, IMediaEditorPresenter
    {
        /// <summary>
        /// Null until ReloadMediaItems first runs; afterwards it holds EmpathyMediaItem wrappers
        /// sorted by name, except that items from CreateMediaItem are appended at the end.
        /// </summary>
        private List<IMediaItem> mediaItems;
        private IMediaItem currentMediaItem;
        /// <summary>
        /// Only ReloadGroups assigns this field, so Groups is null until that method has run.
        /// </summary>
        private List<IGroup> groups;
        /// <summary>
        /// Null until ReloadCategories runs; it then holds the service's categories, filtered and
        /// sorted by name.
        /// </summary>
        private List<MediaCategory> categories;

        /// <summary>
        /// Gets or sets the kernel.
        /// </summary>
        /// <value>The kernel.</value>
        [Inject]
        public IKernel Kernel { get; set; }

        /// <summary>
        /// Gets or sets the exception handler.
        /// </summary>
        /// <value>The exception handler.</value>
        [Inject]
        public IExceptionHandler ExceptionHandler { get; set; }

        /// <summary>
        /// Gets or sets the localization service.
        /// </summary>
        /// <value>The localization service.</value>
        [Inject]
        public ILocalizationService LocalizationService { get; set; }

        /// <summary>
        /// Gets or sets the user interaction.
        /// </summary>
        /// <value>The user interaction.</value>
        [Inject]
        public IUserInteraction UserInteraction { get; set; }

        /// <summary>
        /// Gets or sets the tenant repository.
        /// </summary>
        /// <value>The tenant repository.</value>
        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IGroupRepository GroupRepository { get; set; }

        [Inject]
        public IMediaService MediaService { get; set; }

        /// <summary>
        /// Gets the media items.
        /// </summary>
        /// <value>The media items.</value>
        public IEnumerable<IMediaItem> MediaItems
        {
            get { return this.mediaItems; }
        }

        /// <summary>
        /// Gets the groups.
        /// </summary>
        /// <value>The groups.</value>
        public IEnumerable<IGroup> Groups
        {
            get { return this.groups; }
        }

        /// <summary>
        /// GetCategoryGroups and SetCategoryGroups also assign this property, and only
        /// SetCategoryGroups persists the value.
        /// </summary>
        public IEnumerable<MediaCategoryGroup> CategoryGroups
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the current media item.
        /// </summary>
        /// <value>
        /// The current media item.
        /// </value>
        public IMediaItem CurrentMediaItem
        {
            get
            {
                return this.currentMediaItem;
            }

            set
            {
                // This is a reference comparison, so assigning the same item does nothing, not
                // even a reload of its files; RefreshCurrentMediaItem works around this.
                if (this.currentMediaItem != value)
                {
                    // The previous item's pending edits are saved before the switch. Only Id, Name
                    // and Description are sent, and clearing IsModified prevents the same edit
                    // from being saved a second time.
                    if (this.currentMediaItem != null && this.currentMediaItem.IsModified)
                    {
                        var item = new MediaItem
                        {
                            Id = this.currentMediaItem.Id,
                            Name = this.currentMediaItem.Name,
                            Description = this.currentMediaItem.Description
                        };
                        this.MediaService.UpdateNameDescription(item);

                        this.currentMediaItem.IsModified = false;
                    }

                    this.currentMediaItem = value;
                    if (this.currentMediaItem != null)
                    {
                        var query = new MediaQuery
                        {
                            ItemId = this.currentMediaItem.Id,
                            Type = this.currentMediaItem.Type
                        };

                        // A null reply from the service is treated as an item with no files. Each
                        // file is wrapped with the item's media type before it replaces the item's
                        // file list.
                        var files = this.MediaService.GetMediaItemFiles(query) ?? new MediaBaseObject[0];
                        var mediaBaseObjects = files.Select(f => new EmpathyMediaBaseObject(f, this.currentMediaItem.Type));
                        this.currentMediaItem.ReplaceFiles(mediaBaseObjects);
                    }

                    if (this.View != null)
                    {
                        this.View.UpdateMediaItems();
                    }
                }
            }
        }

        public IEnumerable<MediaCategory> Categories
        {
            get { return this.categories; }
        }

        public MediaCategory CurrentCategory
        {
            get;
            set;
        }

        public event EventHandler<NotificationEventArgs> MediaItemsChanged;

        protected override void OnViewConnected(IMediaEditorView view)
        {
            base.OnViewConnected(view);

            // InitializeView is chained through Succeeded, so the view is updated only on the
            // success path of the data load.
            this.ExceptionHandler.TryAsync(this.InitializeData)
                .Succeeded(this.InitializeView);
        }

        /// <summary>
        /// Order matters: ReloadCategories must fill categories before the first one is picked, and
        /// that pick drives both ReloadMediaItems and GetCategoryGroups. Because the first category
        /// is always taken, a tenant change resets the selection. The null filter is sent to the
        /// service as an empty name.
        /// </summary>
        private void InitializeData()
        {
            this.ReloadCategories();
            this.CurrentCategory = this.categories.FirstOrDefault();
            this.ReloadMediaItems(null);
            this.GetCategoryGroups();
        }

        private void InitializeView()
        {
            this.View.UpdateCategories();
            this.View.UpdateMediaItems();
        }

        /// <summary>
        /// Runs on the UI thread and loads synchronously, without the TryAsync wrapper that is used
        /// when the view connects.
        /// </summary>
        [Subscribe("Tenant.Changed", Thread = DeliveryThread.UserInterface)]
        public void OnTenantChanged(object sender, EventArgs e)
        {
            this.InitializeData();
            this.InitializeView();
        }

        [Subscribe("Group.Changed", Thread = DeliveryThread.UserInterface)]
        public void OnGroupChanged(object sender, EventArgs e)
        {
            this.ReloadGroups("");
        }

        private void ReloadCategories()
        {
            this.categories = new List<MediaCategory>(this.MediaService.GetCategories());
            // Holding Shift during a reload keeps the listed "!" names; otherwise they are
            // removed. The StartsWith test only short-circuits: a name must also equal one of the
            // exact strings to be dropped, so any other "!" name stays.
            if ((Control.ModifierKeys & Keys.Shift) == 0) // Normally hide potentially sensitive categories
            {
                this.categories.RemoveAll(c => c.Name.StartsWith("!", StringComparison.OrdinalIgnoreCase)
                                            && (c.Name == "!trailers!"
                                            || c.Name == "!system!"
                                            || c.Name == "!userimages!"
                                            || c.Name == "!uservideos!"
                                            || c.Name == "!videoident!"
                                            || c.Name == "!chattranscript!"
                                            || c.Name == "!trailervideo!"
                                            || c.Name == "!tvbackground!"
                                            || c.Name == "!static!"));
            }
            this.categories.Sort((c1, c2) => String.Compare(c1.Name, c2.Name, StringComparison.OrdinalIgnoreCase));
            // Re-resolves the selection by Id against the freshly loaded objects; it becomes null
            // if the category was deleted or is now hidden.
            if (this.CurrentCategory != null)
            {
                this.CurrentCategory = this.categories.FirstOrDefault(c => c.Id == this.CurrentCategory.Id);
            }
        }

        /// <summary>
        /// Ends by setting CurrentMediaItem to null, which saves a modified previous item and
        /// redraws the items. If no item was selected, the setter does nothing and no redraw
        /// happens here.
        /// </summary>
        public void ReloadMediaItems(string filter)
        {
            if (this.CurrentCategory == null)
            {
                this.mediaItems = new List<IMediaItem>();
            }
            else
            {
                var query = new MediaQuery
                {
                    CategoryId = this.CurrentCategory.Id,
                    Name = filter ?? String.Empty
                };
                var items = this.MediaService.LoadMediaItems(query);
                this.mediaItems = new List<IMediaItem>(items.Select(m => (IMediaItem)new EmpathyMediaItem(m)));
                this.mediaItems.Sort((m1, m2) => String.Compare(m1.Name, m2.Name, StringComparison.OrdinalIgnoreCase));
            }

            this.CurrentMediaItem = null;
        }

        public void GetCategoryGroups()
        {
            this.CategoryGroups = new List<MediaCategoryGroup>();

            if (this.CurrentCategory != null)
            {
                this.CategoryGroups = this.MediaService.GetGroupStateByCategoryId(this.CurrentCategory.Id);
            }
        }

        /// <summary>
        /// Stores the list even when no category is selected, but persists it only when one is.
        /// </summary>
        public void SetCategoryGroups(IEnumerable<MediaCategoryGroup> groupList)
        {
            this.CategoryGroups = groupList;

            if (this.CurrentCategory != null)
            {
                this.MediaService.SetGroupStateByCategoryId(this.CurrentCategory.Id, groupList);
            }
        }

        /// <summary>
        /// After saving, ReloadCategories replaces the list from the service and looks the new
        /// category up by Id. If the reload has no category with that Id, for example a hidden "!"
        /// name while Shift is not held, CurrentCategory ends up null.
        /// </summary>
        public void CreateCategory(string categoryName)
        {
            var c = new MediaCategory
            {
                Name = categoryName,
                TenantId = this.TenantRepository.SelectedTenantId,
            };

            this.MediaService.SaveCategory(c);

            this.categories.Add(c);
            this.CurrentCategory = c;

            this.ReloadCategories();
            this.View.UpdateCategories();
        }

        /// <summary>
        /// The next selection is the first remaining category in sorted order, or null when none
        /// remain; media items and category groups are not reloaded here.
        /// </summary>
        public void DeleteCategory()
        {
            if (this.CurrentCategory != null)
            {
                this.MediaService.DeleteCategory(this.CurrentCategory);

                this.categories.Remove(this.CurrentCategory);
                this.CurrentCategory = this.categories.FirstOrDefault();

                this.View.UpdateCategories();
            }
        }

        /// <summary>
        /// Requires CurrentCategory to be set. The name is changed on the shared object before
        /// saving, so the local list shows the new name even if the save throws.
        /// </summary>
        public void RenameCategory(string newName)
        {
            this.CurrentCategory.Name = newName;
            this.MediaService.SaveCategory(this.CurrentCategory);
            this.View.UpdateCategories();
        }

        public void RenameCategory(MediaCategory category)
        {
            this.MediaService.SaveCategory(category);
        }

        /// <summary>
        /// Rewrites the prefix of the renamed category's sub-categories and skips the current
        /// category itself. Example: with oldName "Videos" and newName "Clips", "Videos/Intro"
        /// gives Substring(7) = "Intro" and becomes "Clips/Intro". The list is not re-sorted
        /// afterwards.
        /// </summary>
        public void RenameSubFolders(string newName, string oldName)
        {
            foreach (var category in this.Categories)
            {
                if (category.Name.StartsWith(oldName + "/") && category != this.CurrentCategory)
                {
                    string tmp = category.Name.Substring(oldName.Length + 1);
                    category.Name = newName + "/" + tmp;
                    this.MediaService.SaveCategory(category);
                }
            }
        }

        public void CreateMediaItem()
        {
            if (this.CurrentCategory == null)
            {
                this.UserInteraction.Notify("MediaCategoryMissing");
                return;
            }

            // Ask for media item type
            var mtd = this.Kernel.Get<ISelectMediaTypeView>();
            // Only an OK result creates an item. Its name comes from a localization key built from
            // the chosen type, so a type shown as "Image" reads "MediaTypeImageNew".
            if (mtd.ShowDialog() == DialogResult.OK)
            {
                var itemName = this.LocalizationService.GetText("MediaType" + mtd.SelectedType + "New");

                // Create the item
                var item = new MediaItem
                {
                    CategoryId = this.CurrentCategory.Id,
                    Guid = Guid.NewGuid().ToString("D"),
                    Name = itemName,
                    ItemType = mtd.SelectedType
                };
                this.MediaService.SaveMediaItem(item);

                var itemView = new MediaItemView
                {
                    ItemId = item.Id,
                    ItemName = item.Name,
                    ItemDescription = item.Description,
                    CategoryId = item.CategoryId,
                    ItemGuid = item.Guid,
                    ItemCreated = item.Created,
                    ItemCreatedBy = item.CreatedBy,
                    ItemType = item.ItemType
                };

                // Wrap and set as current item
                var mediaItem = new EmpathyMediaItem(itemView);
                // The new item is appended without sorting. Making it current saves a modified
                // previous item, loads the new item's files and redraws the list.
                this.mediaItems.Add(mediaItem);
                this.CurrentMediaItem = mediaItem;
            }
        }

        /// <summary>
        /// Deletes the media item.
        /// </summary>
        public void DeleteMediaItem()
        {
            // Requires a current item. Clearing IsModified keeps the next change of
            // CurrentMediaItem from writing name and description back for the deleted item, which
            // CurrentMediaItem still refers to afterwards.
            this.MediaService.DeleteMediaItem(new MediaItem { Id = this.CurrentMediaItem.Id });
            this.currentMediaItem.IsModified = false;
            this.mediaItems.Remove(this.CurrentMediaItem);
        }

        /// <summary>
        /// Reloads the current media item.
        /// </summary>
        public void RefreshCurrentMediaItem()
        {
            // Nulling the field first makes the setter see a change, so the files are fetched
            // again and the view is redrawn. Because the previous value is then null, pending name
            // and description edits are not saved here.
            var item = this.currentMediaItem;
            this.currentMediaItem = null;
            this.CurrentMediaItem = item;
        }

        public void DeleteMediaItemFile(MediaBaseObject baseObject)
        {
            this.MediaService.DeleteMediaItemFile(baseObject);
        }

        public void ReloadGroups(string filter)
        {
            this.groups = new List<IGroup>();
            this.groups.AddRange(this.GroupRepository.Find(filter));
        }
    }
}
