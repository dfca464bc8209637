/*
 * Manages per-group TV background images and the tenant's after-call image setting. Each group's
 * image is a media item named "Group" plus the group id, kept in the tenant's "!tvbackground!"
 * category; GetOrCreateMediaItem creates that item, LoadImage downloads its first file and
 * RemoveImage deletes it. Initialize and a tenant change both reload the groups, the category and
 * the tenant parameters and read TVBackgroundAfterCall into AfterCallImage, which
 * UpdateAfterCallImage writes back. CollectGroups prepends three pseudo-entries to the sorted
 * groups.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic.Media;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using DownloadSource = Zennonix.Empathy.Services.MediaClient.DownloadSource;
using MediaBaseObject = Zennonix.Empathy.Services.MediaClient.MediaBaseObject;
using MediaCategory = Zennonix.Empathy.Services.MediaClient.MediaCategory;
using MediaItem = Zennonix.Empathy.Services.MediaClient.MediaItem;
using MediaItemType = Zennonix.Empathy.Services.MediaClient.MediaItemType;
using MediaQuery = Zennonix.Empathy.Services.MediaClient.MediaQuery;
using Tenant = Zennonix.Empathy.Services.MediaClient.Tenant;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    internal class TvBackgroundEditorPresenter : PresenterBase<ITvBackgroundEditorView>, ITvBackgroundEditorPresenter
    {
        /// <summary>
        /// Replaced rather than cleared by ReloadGroups, so a list returned earlier by Groups keeps
        /// its old contents.
        /// </summary>
        private List<IGroup> groups;
        /// <summary>
        /// Cache of the selected tenant's parameters; UpdateAfterCallImage changes and extends it.
        /// </summary>
        private List<TenantParameter> tenantParameters;

        [Inject]
        public IGroupRepository GroupRepository { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IConfigurationObjectRepository ConfigurationObjectRepository { get; set; }

        [Inject]
        public ILocalizationService LocalizationService { get; set; }

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public IExceptionHandler ExceptionHandler { get; set; }

        [Inject]
        public IMediaService MediaService { get; set; }

        [Inject]
        public IUserInteraction UserInteraction { get; set; }

        [Inject]
        public IMediaRequest MediaRequest { get; set; }

        public IEnumerable<IGroup> Groups { get { return groups; } }
        public MediaCategory ImageCategory { get; private set; }
        public TvBackgroundAfterCallImage AfterCallImage { get; private set; }

        /// <summary>
        /// Marked for injection, so the container calls it while activating the presenter; it also
        /// subscribes to group changes so the list follows the repository.
        /// </summary>
        [Inject]
        public void Initialize()
        {
            ReloadGroups();
            GroupRepository.GroupsChanged += GroupRepository_GroupsChanged;
            
            ImageCategory = GetOrCreateTvBackgroundCategory();
            tenantParameters = new List<TenantParameter>(ConfigurationService.GetTenantParameters(TenantRepository.SelectedTenantId));
            var p = tenantParameters.FirstOrDefault(x => x.Name == "TVBackgroundAfterCall");
            // Without a stored parameter the setting is None; a stored value that is not a member
            // name of TvBackgroundAfterCallImage makes Enum.Parse throw.
            AfterCallImage = p != null ? (TvBackgroundAfterCallImage)Enum.Parse(typeof(TvBackgroundAfterCallImage), p.Value) : TvBackgroundAfterCallImage.None;
        }

        /// <summary>
        /// Returns a sorted copy with pseudo-groups in front, followed by the real groups ordered
        /// by name ignoring case.
        /// </summary>
        public IEnumerable<IGroup> CollectGroups(string tenantText, string readyText)
        {
            var list = new List<IGroup>(Groups);
            list.Sort((o, o1) => StringComparer.OrdinalIgnoreCase.Compare(o.Name, o1.Name));

            var group = new EmpathyGroup(ConfigurationObjectRepository, new Group
            {
                Id = (int) DummyGroupIds.Separator,
                Name = new string('-', 80)
            });
            var tenant = new EmpathyGroup(ConfigurationObjectRepository, new Group
            {
                Id = (int)DummyGroupIds.Tenant,
                Name = tenantText
            });
            var ready = new EmpathyGroup(ConfigurationObjectRepository, new Group
            {
                Id = (int)DummyGroupIds.Ready,
                Name = readyText
            });

            // Each insert goes to index 0, so the last one inserted ends up first: the order
            // becomes tenant, ready, separator.
            list.Insert(0, group);
            list.Insert(0, ready);
            list.Insert(0, tenant);

            return list;
        }

        /// <summary>
        /// Ids of the pseudo-groups built in CollectGroups, so callers can tell them apart by id.
        /// </summary>
        private enum DummyGroupIds
        {
            Separator = 0,
            Tenant = -1,
            Ready = -2,
        }

        /// <summary>
        /// The name is "Group" plus the id, e.g. group 12 gives "Group12"; a null group gives
        /// "Group0", the same name as the separator entry. A missing item is created with a new
        /// GUID and saved, but no image file is attached here.
        /// </summary>
        public MediaItem GetOrCreateMediaItem(IGroup group)
        {
            var itemName = "Group" + (group != null ? group.Id : 0);
            MediaItem item = MediaService.GetMediaItemByName(ImageCategory, itemName);

            if (item == null)
            {
                var guid = Guid.NewGuid().ToString("D");

                item = new MediaItem
                {
                    Guid = guid,
                    CategoryId = ImageCategory.Id,
                    Description = "TV Background",
                    ItemType = MediaItemType.Image,
                    Name = itemName,
                };

                MediaService.SaveMediaItem(item);
            }

            return item;
        }

        public Image LoadImage(IGroup group)
        {
            // Same item name as GetOrCreateMediaItem; a group without an item has no image.
            var item = MediaService.GetMediaItemByName(ImageCategory, "Group" + (group != null ? group.Id : 0));
            if (item == null)
            {
                return null;
            }

            // Files are looked up for the selected tenant; a null result counts as empty and only
            // the first file is used.
            var query = new MediaQuery { TenantId = TenantRepository.SelectedTenantId, ItemId = item.Id, Type = MediaItemType.Image };
            var file = (MediaService.GetMediaItemFiles(query) ?? new MediaBaseObject[0]).FirstOrDefault();
            if (file == null)
            {
                return null;
            }

            return MediaRequest.DownloadImage(MediaService.RequestDownload(file, DownloadSource.RemoteSource), null);
        }

        /// <summary>
        /// Deletes the whole media item, so a later GetOrCreateMediaItem creates a new one with a
        /// new GUID.
        /// </summary>
        public void RemoveImage(IGroup group)
        {
            var item = MediaService.GetMediaItemByName(ImageCategory, "Group" + (group != null ? group.Id : 0));
            if (item != null)
            {
                MediaService.DeleteMediaItem(item);
            }
        }

        public void UpdateAfterCallImage(TvBackgroundAfterCallImage afterCallImage)
        {
            // Updates the cached parameter in place so later calls find it. A newly created
            // parameter joins the cache, so the next change updates it instead of adding another.
            var item = tenantParameters.FirstOrDefault(p => p.Name == "TVBackgroundAfterCall");
            if (item == null)
            {
                item = new TenantParameter
                {
                    Name = "TVBackgroundAfterCall",
                    TenantId = TenantRepository.SelectedTenantId,
                    Value = afterCallImage.ToString()
                };
                tenantParameters.Add(item);
            }
            else
            {
                item.Value = afterCallImage.ToString();
            }

            ConfigurationService.SaveTenantParameter(item);
        }

        /// <summary>
        /// Delivered on a background thread; the view is told only after every field is refreshed.
        /// Unlike Initialize, it does not subscribe to GroupsChanged again.
        /// </summary>
        [Subscribe("Tenant.Changed", Thread = DeliveryThread.Background)]
        public void OnTenantChanged(object sender, EventArgs e)
        {
            ReloadGroups();
            ImageCategory = GetOrCreateTvBackgroundCategory();
            // AfterCallImage is re-read for the newly selected tenant.
            tenantParameters = new List<TenantParameter>(ConfigurationService.GetTenantParameters(TenantRepository.SelectedTenantId));
            var p = tenantParameters.FirstOrDefault(x => x.Name == "TVBackgroundAfterCall");
            AfterCallImage = p != null ? (TvBackgroundAfterCallImage)Enum.Parse(typeof(TvBackgroundAfterCallImage), p.Value) : TvBackgroundAfterCallImage.None;

            View.TenantChanged();
        }

        private void ReloadGroups()
        {
            groups = new List<IGroup>();
            groups.AddRange(GroupRepository.AllGroups);
        }

        private void GroupRepository_GroupsChanged(object sender, NotificationEventArgs e)
        {
            ReloadGroups();
        }

        /// <summary>
        /// The category is requested by a fixed name for the selected tenant, and all of that
        /// tenant's group items are looked up in it.
        /// </summary>
        private MediaCategory GetOrCreateTvBackgroundCategory()
        {
            var tenant = new Tenant { Id = TenantRepository.SelectedTenantId };
            var category = MediaService.GetOrCreateCategory(tenant, "!tvbackground!");
            return category;
        }
    }
}
