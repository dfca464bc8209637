/*
 * Lets the user edit the selected tenant's static-content media. When a view connects, data loads
 * asynchronously: a base URL is built from the tenant's "StaticPath" parameter, the "!static!"
 * category is fetched or created, and its items are loaded. The view is then refreshed, and a
 * "Tenant.Changed" message repeats both steps on the UI thread. Selecting through CurrentMediaItem
 * first saves a modified previous item's name and description, then loads the new item's files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Core;
using Ninject.Extensions.MessageBroker;
using Ninject.Framework.WinForms;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.ApplicationLogic.Security;
using Zennonix.Empathy.Admin.Data.Media;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.MediaClient;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Media
{
    internal class StaticContentEditorPresenter : PresenterBase<IStaticContentEditorView>, IStaticContentEditorPresenter
    {
        /// <summary>
        /// Stays null until ReloadMediaItems runs, so MediaItems must not be read before data has
        /// loaded.
        /// </summary>
        private List<IMediaItem> mediaItems;
        private IMediaItem currentMediaItem;

        [Inject]
        public IKernel Kernel { get; set; }

        [Inject]
        public IExceptionHandler ExceptionHandler { get; set; }

        [Inject]
        public ILocalizationService LocalizationService { get; set; }

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IUserInteraction UserInteraction { get; set; }
        
        [Inject]
        public IMediaService MediaService { get; set; }

        public string BaseUrl { get; private set; }

        public MediaCategory StaticCategory { get; private set; }

        public IList<IMediaItem> MediaItems
        {
            get
            {
                // Sorts in place on every read, so renamed items are reordered case-insensitively;
                // callers get the live list, not a copy.
                mediaItems.Sort((m1, m2) => String.Compare(m1.Name, m2.Name, StringComparison.OrdinalIgnoreCase));
                return mediaItems;
            }
        }

        public IMediaItem CurrentMediaItem
        {
            get { return currentMediaItem; }
            set
            {
                if (currentMediaItem != value)
                {
                    if (currentMediaItem != null && currentMediaItem.IsModified)
                    {
                        // If another item already uses the edited name, the whole selection change
                        // is abandoned: the old item stays current and modified, and nothing is
                        // saved.
                        if (mediaItems.Exists(mi => mi != currentMediaItem && mi.Name == currentMediaItem.Name))
                            return;
                        // Only Id, Name and Description are sent to the service.
                        var item = new MediaItem { Id = currentMediaItem.Id, Name = currentMediaItem.Name, Description = currentMediaItem.Description};
                        MediaService.UpdateNameDescription(item);
                        currentMediaItem.IsModified = false;
                    }

                    currentMediaItem = value;

                    if (currentMediaItem != null)
                    {
                        var query = new MediaQuery { ItemId = currentMediaItem.Id, Type = currentMediaItem.Type };
                        // A null result counts as no files; each file is wrapped with the item's
                        // Type.
                        var files = MediaService.GetMediaItemFiles(query) ?? new MediaBaseObject[0];
                        var items = files.Select(f => (IMediaBaseObject)new EmpathyMediaBaseObject(f, currentMediaItem.Type));
                        currentMediaItem.ReplaceFiles(items);
                    }

                    if (View != null)
                        View.UpdateMediaItems();
                }
            }
        }

        public event EventHandler<NotificationEventArgs> MediaItemsChanged;

        protected override void OnViewConnected(IStaticContentEditorView view)
        {
            base.OnViewConnected(view);

            // InitializeView runs only if InitializeData completes without throwing.
            ExceptionHandler.TryAsync(InitializeData).Succeeded(InitializeView);
        }

        private void InitializeData()
        {
            var staticPathParam = ConfigurationService.GetTenantParameters(TenantRepository.SelectedTenantId)
                .FirstOrDefault(p => p.Name == "StaticPath");
            // Without the parameter, "???" is used as the path so that a URL is still formed; the
            // result has the shape "{server address}static-content/{path}/".
            var path = staticPathParam == null ? "???" : staticPathParam.Value;
            BaseUrl = string.Format("{0}static-content/{1}/", TenantRepository.GetTenantBasedServerAddress(), path);
            GetOrCreateStaticCategory();
            // Clearing the selection through the setter saves any pending edit of the previous
            // item first, unless its name clashes with another item's.
            ReloadMediaItems(null);
        }

        private void GetOrCreateStaticCategory()
        {
            var tenant = new Tenant { Id = TenantRepository.SelectedTenantId };
            StaticCategory = MediaService.GetOrCreateCategory(tenant, "!static!");
        }

        private void InitializeView()
        {
            View.UpdateMediaItems();
        }

        [Subscribe("Tenant.Changed", Thread = DeliveryThread.UserInterface)]
        public void OnTenantChanged(object sender, EventArgs e)
        {
            InitializeData();
            InitializeView();
        }

        public void ReloadMediaItems(string filter)
        {
            // A null filter is sent as an empty Name; StaticCategory must already be set.
            var items = MediaService.LoadMediaItems(new MediaQuery { CategoryId = StaticCategory.Id, Name = filter ?? "" });
            mediaItems = new List<IMediaItem>(items.Select(m => (IMediaItem)new EmpathyMediaItem(m)));
            mediaItems.Sort((m1, m2) => String.Compare(m1.Name, m2.Name, StringComparison.OrdinalIgnoreCase));

            CurrentMediaItem = null;
        }

        public void DeleteMediaItem()
        {
            // Requires a current item. Clearing IsModified keeps the setter from saving the
            // deleted item when the selection changes later, because the item stays
            // CurrentMediaItem after removal.
            MediaService.DeleteMediaItem(new MediaItem { Id = CurrentMediaItem.Id });
            CurrentMediaItem.IsModified = false;
            mediaItems.Remove(CurrentMediaItem);
        }
    }
}
