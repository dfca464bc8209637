/*
 * Gathers the enabled theme tenants that the admin can pick from, along with download links to
 * their screenshots. The selected tenant's ThemesBeingLoaded parameter picks the prefix used to
 * look them up. The lists are rebuilt on injection and on every Tenant.Changed message, after
 * which the view is told to refresh. NeedsThemeUpdate lets callers check whether that parameter
 * has changed since the last rebuild.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ninject.Core;
    using Ninject.Extensions.MessageBroker;
    using Ninject.Framework.WinForms;
    using Zennonix.Empathy.Services;
    using Zennonix.Empathy.Services.ConfigurationClient;
    using Zennonix.Empathy.Services.MediaClient;
    using Zennonix.Empathy.Admin.Data.Configuration;
    using Zennonix.Empathy.Admin.Data.Media;

    public class ThemeSwitcherPresenter : PresenterBase<IThemeSwitcherView>, IThemeSwitcherPresenter
    {
        private List<ITenant> themeTenants = new List<ITenant>();

        [Inject]
        public ITenantRepository TenantRepository { get; set; }

        [Inject]
        public IMediaService MediaService { get; set; }

        [Inject]
        public IConfigurationService ConfigurationService { get; set; }

        public IEnumerable<ITenant> ThemeTenants
        {
            get { return themeTenants; }
        }

        /// <summary>
        /// Keyed by theme tenant id; each inner dictionary maps a zero-based screenshot index to
        /// its download link.
        /// </summary>
        public Dictionary<int, Dictionary<int, string>> ScreenshotLinks { get; set; }

        public ITenant CurrentTenant
        {
            get { return TenantRepository.SelectedTenant; }
        }

        /// <summary>
        /// Holds the prefix used at the last rebuild, which NeedsThemeUpdate compares against.
        /// </summary>
        private string CurrentThemeType { get; set; }

        [Inject]
        public void Initialize()
        {
            UpdateThemeTenants();
        }

        [Subscribe("Tenant.Changed", Thread = DeliveryThread.UI)]
        public void OnTenantChanged(Object sender, EventArgs e)
        {
            UpdateThemeTenants();
            View.UpdateThemes();
        }

        /// <summary>
        /// An "Agent" value selects "ThemeAgent:"; a missing parameter or any other value falls
        /// back to "Theme:".
        /// </summary>
        private string GetThemeName()
        {
            IEnumerable<TenantParameter> tenantParameters = this.ConfigurationService.GetTenantParameters(this.TenantRepository.SelectedTenantId);
            TenantParameter theme = tenantParameters.FirstOrDefault(p => p.Name == "ThemesBeingLoaded");
            if (theme == null)
                return "Theme:";

            switch (theme.Value)
            {
                case "Agent": return "ThemeAgent:";
                default: return "Theme:";
            }
        }

        /// <summary>
        /// This asks the configuration service again on every call, so it reflects changes to the
        /// parameter made after the last rebuild.
        /// </summary>
        public bool NeedsThemeUpdate()
        {
            return !string.Equals(CurrentThemeType, GetThemeName());
        }

        public void UpdateThemeTenants()
        {
            // A new list replaces the old one, so any sequence obtained earlier from ThemeTenants
            // keeps the previous contents.
            themeTenants = new List<ITenant>();

            string theme = GetThemeName();
            CurrentThemeType = theme;
            IEnumerable<ITenant> parentAndThemeTenants = TenantRepository.Find(theme).Where(t => t.State == ObjectState.Enabled);
            themeTenants.AddRange(parentAndThemeTenants);

            ScreenshotLinks = new Dictionary<int, Dictionary<int, string>>();

            foreach (ITenant tenant in themeTenants)
            {
                List<MediaCategory> categoriesList = new List<MediaCategory>(MediaService.GetCategoriesByTenantId(tenant.Id));
                // Only a category named exactly "Theme:Screenshot" counts as the screenshot
                // source.
                MediaCategory screenshotCategory = categoriesList.Find((MediaCategory c) => c.Name.Equals("Theme:Screenshot"));

                Dictionary<int, string> links = new Dictionary<int, string>();

                // idx advances only for items that gave a file, so keys stay contiguous: with
                // three screenshot items where the second has no files, the keys are 0 and 1.
                int idx = 0;
                if (screenshotCategory != null)
                {
                    IEnumerable<MediaItemView> mediaItemViews = MediaService.LoadMediaItems(new MediaQuery { CategoryId = screenshotCategory.Id });
                    foreach (MediaItemView mediaItemView in mediaItemViews)
                    {
                        if (mediaItemView.ItemType == MediaItemType.Screenshots)
                        {
                            EmpathyMediaItem empathyMediaItem = new EmpathyMediaItem(mediaItemView);
                            MediaQuery query = new MediaQuery { TenantId = tenant.Id, ItemId = mediaItemView.ItemId, Type = mediaItemView.ItemType };
                            // A null file list from the service is treated as empty.
                            IEnumerable<MediaBaseObject> availableFiles = MediaService.GetMediaItemFiles(query) ?? new MediaBaseObject[] { };
                            IEnumerable<IMediaBaseObject> files = availableFiles.Select(f => new EmpathyMediaBaseObject(f, empathyMediaItem.Type) as IMediaBaseObject);
                            empathyMediaItem.ReplaceFiles(files);

                            IMediaBaseObject firstObj = empathyMediaItem.Files.FirstOrDefault();
                            if (firstObj != null)
                            {
                                // Only the first file of each item is used, and it is expected to
                                // be a MediaImage.
                                MediaImage img = (MediaImage)firstObj.BaseObject;
                                string link = MediaService.RequestDownload(img, DownloadSource.RemoteSource);
                                links.Add(idx, link);
                                idx++;
                            }
                        }
                    }
                    // A tenant with no screenshot category gets no entry at all; one whose
                    // category gives no usable files gets an empty dictionary.
                    ScreenshotLinks.Add(tenant.Id, links);
                }
            }
        }

        public void SaveTenant()
        {
            TenantRepository.Save(CurrentTenant);
        }
    }
}
