/*
 * Tests of the media documents and the documents built on media items (static content, media
 * editor, theme switcher and TV backgrounds) drive each one through its named controls, then check
 * the media and configuration services. Each test instance writes its own 20-by-10 PNG to the temp
 * folder. Media created through the UI is checked through the kernel's IMediaService, and the
 * theme test also stores data straight through the services while the document is open. Dispose
 * removes the file after the base class cleans up.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Xunit;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Admin.Data.Configuration;
using Zennonix.Empathy.Admin.Data.Media;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.MediaClient;
using Zennonix.Empathy.Services.SecurityClient;
using ObjectState = Zennonix.Empathy.Services.ConfigurationClient.ObjectState;
using Tenant = Zennonix.Empathy.Services.ConfigurationClient.Tenant;

namespace Enterprise.Tests.Admin
{
    // The media documents and the configuration documents built on media items, behind the licence check.
    public class MediaTests : AdminTestBase
    {
        /// <summary>
        /// The name holds a new Guid, and xUnit builds one instance per test, so each test gets its
        /// own file.
        /// </summary>
        private readonly string png = Path.Combine(Path.GetTempPath(), "media-" + Guid.NewGuid().ToString("N") + ".png");

        public MediaTests()
        {
            // The width of 20 is what later asserts use to tell this image from the seeded one,
            // which is 16 wide.
            using (var bitmap = new Bitmap(20, 10))
                bitmap.Save(png, ImageFormat.Png);
        }

        /// <summary>
        /// This helper clicks plain buttons only, unlike the toolbar helper in the group editor
        /// tests.
        /// </summary>
        static void Click(Control root, string name)
        {
            Named<Button>(root, name).PerformClick();
        }

        [Fact]
        public void StaticContentItemIsShownRenamedAndDeleted()
        {
            var view = Open<StaticContentEditorView>("View.StaticContentEditor");
            var list = Named<ListBox>(view, "itemList");
            // Pump gets 15000 as its limit, and the test needs the list to have items before it
            // selects the first.
            Assert.True(Pump(() => list.Items.Count > 0, 15000));
            list.SelectedIndex = 0;
            // The address box shows the item's web address, and the picture box shows the seeded
            // 16-pixel-wide logo.
            Assert.Equal("http://127.0.0.1/empathy/static-content/default/logo.png", Named<TextBox>(view, "addressBox").Text);
            Assert.Equal(16, Named<PictureBox>(view, "mediaImage").Image.Width);

            Named<TextBox>(view, "nameBox").Text = "banner.png";
            Named<Button>(view, "saveButton").PerformClick();
            var media = kernel.Get<IMediaService>();
            // The rename is stored on media item 1, and the list shows the new name.
            Assert.Equal("banner.png", media.GetMediaItemById(1).Name);
            Assert.Equal("banner.png", list.Items.Cast<object>().Single().ToString());

            Named<Button>(view, "deleteButton").PerformClick();
            Assert.Null(media.GetMediaItemById(1));
            Assert.Empty(list.Items);
        }

        [Fact]
        public void MediaCategoryAndImageItemAreCreatedShownRenamedAndDeleted()
        {
            var view = Open<MediaEditorView>("View.MediaEditor");
            var categories = Named<ListBox>(view, "categoryList");
            Assert.True(Pump(() => categories.Items.Count > 0, 15000));
            Named<TextBox>(view, "categoryNameBox").Text = "Posters";
            // The category created this way becomes the selected one in the list.
            Click(view, "newCategoryButton");
            var media = kernel.Get<IMediaService>();
            var category = media.GetCategories().Single(c => c.Name == "Posters");
            Assert.Equal(category.Id, ((MediaCategory)categories.SelectedItem).Id);
            Check(Named<CheckedListBox>(view, "groupList"), "Sales");
            // Checking Sales links the category to group id 1.
            Assert.Equal(new[] { 1 }, media.GetGroupStateByCategoryId(category.Id).Select(g => g.GroupId));

            // The new-item dialog is modal, so its handler picks the Image type and confirms
            // before the click that opens it.
            OnNextDialog(dialog =>
            {
                Named<ListBox>(dialog, "list").SelectedItem = MediaItemType.Image;
                Click(dialog, "okButton");
            });
            Click(view, "newItemButton");
            // A new image item starts with the name "New image".
            Assert.Equal("New image", Named<TextBox>(view, "nameBox").Text);
            // The next file dialog is answered with the test PNG, and its 20-pixel width then
            // shows in the preview.
            OnNextFileDialog(png);
            Click(view, "addFileButton");
            Assert.Equal(20, Named<PictureBox>(view, "mediaImage").Image.Width);
            Assert.Equal(Path.GetFileName(png), Named<ListBox>(view, "fileList").Items.Cast<IMediaBaseObject>().Single().FileName);

            Named<TextBox>(view, "nameBox").Text = "Poster";
            Click(view, "saveButton");
            // After the save, the category holds exactly one item, named Poster.
            Assert.Equal("Poster", media.LoadMediaItems(new MediaQuery { CategoryId = category.Id }).Single().ItemName);
            Named<TextBox>(view, "categoryNameBox").Text = "Posters 2026";
            // Renaming the category keeps its Id.
            Click(view, "renameCategoryButton");
            Assert.Equal("Posters 2026", media.GetCategories().Single(c => c.Id == category.Id).Name);

            Named<ListBox>(view, "itemList").SelectedIndex = 0;
            // The item is deleted before the category.
            Click(view, "deleteItemButton");
            Assert.Empty(media.LoadMediaItems(new MediaQuery { CategoryId = category.Id }));
            Click(view, "deleteCategoryButton");
            Assert.DoesNotContain(media.GetCategories(), c => c.Id == category.Id);
        }

        [Fact]
        public void ThemeIsChosenForTheTenantFromTheThemeTenantsScreenshots()
        {
            var view = Open<ThemeSwitcherView>("View.ThemeSwitcher");
            // The label names the current tenant, Default.
            Assert.StartsWith("Tenant Default", Named<Label>(view, "tenantLabel").Text);
            // A theme tenant with a screenshot, added while the document is open.
            var configuration = kernel.Get<IConfigurationService>();
            var theme = new Tenant { Name = "Theme:Ocean", Hash = "theme-ocean", State = ObjectState.Enabled };
            configuration.SaveTenant(theme);
            var media = kernel.Get<IMediaService>();
            // The screenshot lives in the theme tenant's "Theme:Screenshot" category.
            var category = media.GetOrCreateCategory(new Zennonix.Empathy.Services.MediaClient.Tenant { Id = theme.Id }, "Theme:Screenshot");
            var item = new MediaItem { CategoryId = category.Id, Name = "Start page", ItemType = MediaItemType.Screenshots };
            media.SaveMediaItem(item);
            // The upload runs in order: BeginUpload, one UploadDataChunk with the whole PNG, then
            // EndUpload.
            var upload = media.BeginUpload(item, new MediaImage { FileName = "ocean.png" });
            media.UploadDataChunk(upload, File.ReadAllBytes(png));
            media.EndUpload(upload, false);

            // The theme was added after the document opened, so the list is reloaded before it is
            // searched.
            Click(view, "reloadButton");
            var themes = Named<ListBox>(view, "themeList");
            // FindIndex gives -1 if the theme is missing, which clears the selection, and the
            // screenshot check then fails.
            themes.SelectedIndex = themes.Items.Cast<ITenant>().ToList().FindIndex(t => t.Name == "Theme:Ocean");
            Assert.Equal(20, All(Named<FlowLayoutPanel>(view, "screenshotPanel")).OfType<PictureBox>().Single().Image.Width);
            Click(view, "applyButton");
            // Applying a theme stores its name as the description of tenant 1, and the label
            // appends it.
            Assert.Equal("Theme:Ocean", configuration.GetTenants(new TenantQuery { Id = 1 }).Single().Description);
            Assert.Contains("theme: Theme:Ocean", Named<Label>(view, "tenantLabel").Text);
        }

        [Fact]
        public void TvBackgroundImageOfAGroupIsSetShownAndRemovedAndTheAfterCallChoiceSaved()
        {
            // A super user with the Operative target; the feature licence reads as absent.
            var view = Open<TvBackgroundEditorView>("View.TvBackgroundEditor");
            var groups = Named<ListBox>(view, "groupList");
            Assert.True(Pump(() => groups.Items.Count > 0, 15000));
            // The Sales group is selected by name, since its position in the list is not fixed.
            groups.SelectedIndex = groups.Items.Cast<IGroup>().ToList().FindIndex(g => g.Name == "Sales");
            OnNextFileDialog(png);
            Click(view, "setImageButton");
            Assert.Equal(20, Named<PictureBox>(view, "imageBox").Image.Width);
            var media = kernel.Get<IMediaService>();
            // Group background images are media items in the tenant's "!tvbackground!" category.
            // The item for the selected group is named Group1.
            var category = media.GetOrCreateCategory(new Zennonix.Empathy.Services.MediaClient.Tenant { Id = 1 }, "!tvbackground!");
            Assert.NotNull(media.GetMediaItemByName(category, "Group1"));
            Click(view, "removeImageButton");
            Assert.Null(Named<PictureBox>(view, "imageBox").Image);
            // Removing the image clears the preview and deletes the item.
            Assert.Null(media.GetMediaItemByName(category, "Group1"));

            var afterCall = Named<ComboBox>(view, "afterCallBox");
            // ReadyImage is chosen first, so choosing KeepImage is always a change of selection.
            afterCall.SelectedItem = TvBackgroundAfterCallImage.ReadyImage;
            afterCall.SelectedItem = TvBackgroundAfterCallImage.KeepImage;
            // The choice is stored as the tenant parameter TVBackgroundAfterCall, holding the enum
            // name.
            Assert.Equal("KeepImage", kernel.Get<IConfigurationService>().GetTenantParameters(1).Single(p => p.Name == "TVBackgroundAfterCall").Value);
        }

        [Fact]
        public void TvBackgroundStaysHiddenFromOperatorsWithoutTheFeatureLicence()
        {
            // The operator holds the Operative target, yet the tile stays hidden.
            StartWithRole("operator", "Operators", SystemTarget.Administrator, SystemTarget.Operative);
            Presenter.Broadcast("Connection.Established");
            Assert.False(All(form.StartPageView).OfType<Button>().Single(b => (string)b.Tag == "View.TvBackgroundEditor").Visible);
        }

        public override void Dispose()
        {
            // The base cleanup runs before the PNG is deleted.
            base.Dispose();
            File.Delete(png);
        }
    }
}
