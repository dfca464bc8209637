/*
 * Drives the video ident document and its dialogs for tenants 1 and 2 through their named
 * controls, then reads cards, items, data fields, reasons and coverings back from the
 * configuration service and uploaded images from the media service. Most tests start from tenant
 * 1's seeded card with its first item selected, and a tab page must be shown before its buttons
 * act. Dialog answers, file choices and names are registered before the click that opens the
 * dialog. Test images are blank PNG files in the temp folder, deleted by the test that wrote them.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Xunit;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Admin.ApplicationLogic.Configuration;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;

namespace Enterprise.Tests.Admin
{
    // The video ident document (View.VideoIdent) and its dialogs, driven through their controls.
    public class VideoIdentTests : AdminTestBase
    {
        /// <summary>
        /// Resolved from the kernel on every access.
        /// </summary>
        private IConfigurationService Service { get { return kernel.Get<IConfigurationService>(); } }

        [Fact]
        public void SetupDialogCreatesTheDefaultCardsOfATenantWithoutCards()
        {
            Start();
            Presenter.Broadcast("Connection.Established");
            var tenants = kernel.Get<ITenantRepository>();
            // Tenant 2 has no cards, so opening the document brings up the setup dialog that the
            // handler below answers.
            tenants.SelectTenant(tenants.Get(2), true);
            Pump(() => false, 50);
            // Answers the setup dialog by ticking createOldBox and confirming.
            OnNextDialog(dialog =>
            {
                Named<CheckBox>(dialog, "createOldBox").Checked = true;
                Named<Button>(dialog, "okButton").PerformClick();
            });
            Presenter.Broadcast("View.VideoIdent");
            // The document is found among the dock panel's contents because it is opened by
            // broadcast rather than through Open.
            var view = form.DockPanel.Contents.OfType<VideoIdentView>().Single();
            // Card creation completes in the background, so the list is polled for up to the long
            // wait until three cards show.
            Assert.True(Pump(() => Named<ListBox>(view, "cardList").Items.Count == 3, 10000));

            var cards = Service.GetIdCards(2).ToList();
            Assert.Equal(3, cards.Count);
            // Every item image of every created card is a path starting with a slash.
            Assert.All(cards, card => Assert.All(Service.GetIdCardItems(card.Id), item => Assert.StartsWith("/", item.Image)));
            Assert.Equal(2, Service.GetIdCardItems(cards[0].Id).Count());
        }

        [Fact]
        public void CardWithItemGroupsAndImageIsCreatedSavedReadBackAndDeleted()
        {
            var view = Open<VideoIdentView>("View.VideoIdent");
            OnNextName("Residence permit");
            Named<Button>(view, "newCardButton").PerformClick();
            var features = Named<CheckedListBox>(view, "featureList");
            // Features are ticked by finding the enum value in the list, and the card then stores
            // exactly that one flag.
            features.SetItemChecked(features.Items.IndexOf(IdCardSecurityFeature.Uv), true);
            Check(Named<CheckedListBox>(view, "cardGroupList"), "Sales");
            Named<Button>(view, "saveCardButton").PerformClick();

            var card = Service.GetIdCards(1).Single(c => c.Name == "Residence permit");
            Assert.Equal(IdCardSecurityFeature.Uv, card.SecurityFeatures);
            // Sales has group id 1 here; Support and Head office below are 2 and 3.
            Assert.Equal(new[] { 1 }, Service.GetCardGroups(card.Id).Select(g => g.GroupId));

            Named<Button>(view, "newItemButton").PerformClick();
            Named<TextBox>(view, "itemNameBox").Text = "Photo";
            Check(Named<CheckedListBox>(view, "itemGroupList"), "Support");
            Named<Button>(view, "saveItemButton").PerformClick();
            // A blank 40 by 30 PNG, chosen through the file dialog answered just before the
            // upload.
            var png = WritePng(40, 30);
            OnNextFileDialog(png);
            Named<Button>(view, "uploadImageButton").PerformClick();

            var item = Service.GetIdCardItems(card.Id).Single();
            Assert.Equal("Photo", item.Name);
            Assert.Equal(new[] { 2 }, Service.GetCardItemGroups(item.Id).Select(g => g.GroupId));
            // The label reports the uploaded size as width x height.
            Assert.EndsWith("40 x 30", Named<Label>(view, "itemImageLabel").Text);
            var media = kernel.Get<IMediaService>();
            using (var client = new WebClient())
            using (var image = Image.FromStream(new MemoryStream(client.DownloadData(media.BaseUrl + item.Image.TrimStart('/')))))
            {
                Assert.Equal(new Size(40, 30), image.Size);
            }

            // This confirmation is answered by clicking its Yes button rather than by setting a
            // result.
            OnNextDialog(dialog => Named<Button>(dialog, "buttonYes").PerformClick());
            Named<Button>(view, "deleteCardButton").PerformClick();
            Assert.DoesNotContain(Service.GetIdCards(1), c => c.Name == "Residence permit");
            // Deleting the card also removes its items and, below, all of the tenant's video ident
            // media.
            Assert.Empty(Service.GetIdCardItems(card.Id));
            Assert.Empty(VideoIdentMedia());
            File.Delete(png);
        }

        [Fact]
        public void CardAndNumberImagesAreUploadedAndDeleted()
        {
            var view = OpenSeededCard();
            var png = WritePng(60, 38);
            foreach (var kind in new[] { "Card", "Number" })
            {
                OnNextFileDialog(png);
                // Button names are built from the kind, giving uploadCardImageButton and
                // uploadNumberImageButton.
                Named<Button>(view, "upload" + kind + "ImageButton").PerformClick();
            }
            // Read back when the card is shown again.
            Named<ListBox>(view, "cardList").SelectedIndex = -1;
            Named<ListBox>(view, "cardList").SelectedIndex = 0;
            Assert.Equal(new Size(60, 38), Named<PictureBox>(view, "cardImageBox").Image.Size);
            Assert.Equal(new Size(60, 38), Named<PictureBox>(view, "numberImageBox").Image.Size);

            Named<Button>(view, "deleteNumberImageButton").PerformClick();
            Assert.Null(Named<PictureBox>(view, "numberImageBox").Image);
            // Only one media item is left once the number image is deleted.
            Assert.Equal(new[] { "7f3c2a10-5b1e-4d8a-9c61-2f0e4b7a9d01_IdCardId1" }, VideoIdentMedia());
            File.Delete(png);
        }

        [Fact]
        public void ItemDataFieldsAreEditedInTheDataDialog()
        {
            var view = OpenSeededCard();
            // Filled inside the handler, since the dialog is modal and its records can only be
            // counted while it is open.
            int afterNew = 0;
            OnNextDialog(dialog =>
            {
                Named<ListBox>(dialog, "dataList").SelectedIndex = 0;
                Named<TextBox>(dialog, "dataNameBox").Text = "Document number";
                Named<ComboBox>(dialog, "dataTypeBox").SelectedItem = IdCardDataType.Number;
                Named<Button>(dialog, "saveDataButton").PerformClick();
                // New adds a record at once, so the count taken next includes it beside the edited
                // one, giving 2.
                Named<Button>(dialog, "newDataButton").PerformClick();
                afterNew = Service.GetIdCardData(1).Count();
                // Deletes the new record again, leaving only the renamed one.
                Named<Button>(dialog, "deleteDataButton").PerformClick();
                // Setting the result closes the modal dialog so the click below returns.
                dialog.DialogResult = DialogResult.OK;
            });
            Named<Button>(view, "dataButton").PerformClick();

            Assert.Equal(2, afterNew);
            var data = Service.GetIdCardData(1).Single();
            Assert.Equal("Document number", data.Name);
            Assert.Equal(IdCardDataType.Number, data.IdCardDataType);
        }

        [Fact]
        public void ReasonAndAbortReasonAreCreatedWithGroupsAndDeleted()
        {
            var view = Open<VideoIdentView>("View.VideoIdent");
            foreach (var prefix in new[] { "reason", "abortReason" })
            {
                // Each list has its own page, and its buttons act only while that page is shown.
                ShowPage(view, prefix == "reason" ? "Reasons" : "Abort reasons");
                OnNextName("Fraud suspected");
                // Button and list names share the prefix, as in reasonNewButton and
                // abortReasonNewButton.
                Named<Button>(view, prefix + "NewButton").PerformClick();
                Check(Named<CheckedListBox>(view, prefix + "GroupList"), "Head office");
                Named<Button>(view, prefix + "SaveButton").PerformClick();
            }
            var reason = Service.GetReasons(1).Single(r => r.Name == "Fraud suspected");
            var abortReason = Service.GetAbortReasons(1).Single(r => r.Name == "Fraud suspected");
            Assert.Equal(new[] { 3 }, Service.GetReasonGroups(reason.Id).Select(g => g.GroupId));
            Assert.Equal(new[] { 3 }, Service.GetAbortReasonGroups(abortReason.Id).Select(g => g.GroupId));

            // The abort reason is deleted while its page is still shown from the last loop pass;
            // then the reasons page is brought back for the other delete.
            Named<Button>(view, "abortReasonDeleteButton").PerformClick();
            ShowPage(view, "Reasons");
            Named<Button>(view, "reasonDeleteButton").PerformClick();
            // Only the seeded reason and abort reason remain.
            Assert.Equal(new[] { "Account opening" }, Service.GetReasons(1).Select(r => r.Name));
            Assert.Equal(new[] { "Document unreadable" }, Service.GetAbortReasons(1).Select(r => r.Name));
        }

        [Fact]
        public void CheckScriptPassesGoodInputAndFailsBadInput()
        {
            var view = OpenSeededCard();
            var input = Named<TextBox>(view, "testInputBox");
            // This input passes the seeded card's check script, and the shorter one below fails
            // it.
            input.Text = "L01X00T47";
            Named<Button>(view, "testButton").PerformClick();
            Assert.Equal("Passed", Named<Label>(view, "testResultLabel").Text);
            input.Text = "L01X";
            Named<Button>(view, "testButton").PerformClick();
            Assert.Equal("Failed", Named<Label>(view, "testResultLabel").Text);

            // Each line on its own, reported in one message.
            input.Text = "L01X00T47\r\nL01X";
            // The report is captured before the click because it appears as a modal message.
            var report = OnNextMessage();
            Named<Button>(view, "testAllButton").PerformClick();
            Assert.Contains("L01X00T47: passed\r\nL01X: failed", report());
        }

        [Fact]
        public void CheckScriptThatDoesNotCompileIsReported()
        {
            var view = OpenSeededCard();
            // The misspelled member makes compiling the script fail, and the compile error names
            // it.
            Named<TextBox>(view, "scriptBox").Text = "return input.Lenght == 9;";
            var report = OnNextMessage();
            Named<Button>(view, "testButton").PerformClick();
            Assert.Contains("Lenght", report());
            // A script that fails to compile counts as a failed test.
            Assert.Equal("Failed", Named<Label>(view, "testResultLabel").Text);
        }

        [Fact]
        public void CoveringImageIsCreatedWithItsOverlayAndDeleted()
        {
            var view = OpenSeededCard();
            ShowPage(view, "Covering images");
            OnNextName("Glare");
            Named<Button>(view, "newCoveringButton").PerformClick();
            var png = WritePng(50, 20);
            OnNextFileDialog(png);
            // The overlay uploaded to the new covering is stored as a media path starting with a
            // slash.
            Named<Button>(view, "uploadCoveringOverlayButton").PerformClick();

            var covering = Service.GetIdCardCoveringImages(1).Single();
            Assert.Equal("Glare", covering.Title);
            Assert.StartsWith("/", covering.Overlay);
            Assert.EndsWith("50 x 20", Named<Label>(view, "coveringOverlayLabel").Text);

            // A renamed covering keeps its overlay.
            Named<TextBox>(view, "coveringTitleBox").Text = "Glare left";
            Named<Button>(view, "saveCoveringButton").PerformClick();
            Assert.Equal("Glare left", Service.GetIdCardCoveringImages(1).Single().Title);
            Assert.EndsWith("50 x 20", Named<Label>(view, "coveringOverlayLabel").Text);

            Named<Button>(view, "deleteCoveringButton").PerformClick();
            Assert.Empty(Service.GetIdCardCoveringImages(1));
            // Deleting the covering removes its overlay from the media as well.
            Assert.Empty(VideoIdentMedia());
            File.Delete(png);
        }

        [Fact]
        public void ExamplePictureIsKeptPerLanguageAndDeleted()
        {
            var view = OpenSeededCard();
            ShowPage(view, "Example pictures");
            // Example pictures are kept per security feature and per locale; Hologram is chosen
            // first.
            Named<ComboBox>(view, "exampleBox").SelectedItem = IdCardSecurityFeature.Hologram;
            var locale = Named<ComboBox>(view, "exampleLocaleBox");
            var picture = Named<PictureBox>(view, "examplePicture");
            locale.SelectedItem = "de";
            var png = WritePng(24, 16);
            OnNextFileDialog(png);
            Named<Button>(view, "uploadExampleButton").PerformClick();
            Assert.Equal(new Size(24, 16), picture.Image.Size);

            locale.SelectedItem = "en";
            // The other locale has no picture of its own, and switching back shows the uploaded
            // one again.
            Assert.Null(picture.Image);
            locale.SelectedItem = "de";
            Assert.NotNull(picture.Image);
            Named<Button>(view, "deleteExampleButton").PerformClick();
            Assert.Null(picture.Image);
            File.Delete(png);
        }

        // The document with the seeded card and its item selected.
        private VideoIdentView OpenSeededCard()
        {
            // Index 0 is the seeded card and then its one item.
            var view = Open<VideoIdentView>("View.VideoIdent");
            Named<ListBox>(view, "cardList").SelectedIndex = 0;
            Named<ListBox>(view, "itemList").SelectedIndex = 0;
            return view;
        }

        // The names of the media items of tenant 1's video ident.
        private string[] VideoIdentMedia()
        {
            // Filters tenant 1's media to the video ident category and returns the item names.
            return kernel.Get<IMediaService>().LoadMediaItems(new Zennonix.Empathy.Services.MediaClient.MediaQuery { TenantId = 1 })
                .Where(m => m.CategoryName == "!videoident!").Select(m => m.ItemName).ToArray();
        }

        // Buttons act only on the page shown.
        private static void ShowPage(VideoIdentView view, string text)
        {
            var pages = Named<TabControl>(view, "pages");
            // Single throws when no tab carries that text.
            pages.SelectedTab = pages.TabPages.Cast<TabPage>().Single(p => p.Text == text);
        }

        private static string WritePng(int width, int height)
        {
            // A fresh name per call keeps the images of different tests apart; the caller deletes
            // the file.
            var path = Path.Combine(Path.GetTempPath(), "videoident-" + System.Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = new Bitmap(width, height))
                bitmap.Save(path, ImageFormat.Png);
            return path;
        }

        // Answers the next name question of the view.
        private static void OnNextName(string name)
        {
            // Registered like any dialog answer, so it must come before the click that asks for
            // the name.
            OnNextDialog(dialog =>
            {
                Named<TextBox>(dialog, "nameBox").Text = name;
                Named<Button>(dialog, "okButton").PerformClick();
            });
        }
    }
}
