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
        private IConfigurationService Service { get { return kernel.Get<IConfigurationService>(); } }

        [Fact]
        public void SetupDialogCreatesTheDefaultCardsOfATenantWithoutCards()
        {
            Start();
            Presenter.Broadcast("Connection.Established");
            var tenants = kernel.Get<ITenantRepository>();
            tenants.SelectTenant(tenants.Get(2), true);
            Pump(() => false, 50);
            OnNextDialog(dialog =>
            {
                Assert.IsType<VideoIdentSetupView>(dialog);
                Named<CheckBox>(dialog, "createOldBox").Checked = true;
                Named<Button>(dialog, "okButton").PerformClick();
            });
            Presenter.Broadcast("View.VideoIdent");
            var view = form.DockPanel.Contents.OfType<VideoIdentView>().Single();
            Assert.True(Pump(() => Named<ListBox>(view, "cardList").Items.Count == 3, 10000));

            var cards = Service.GetIdCards(2).ToList();
            Assert.Equal(3, cards.Count);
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
            features.SetItemChecked(features.Items.IndexOf(IdCardSecurityFeature.Uv), true);
            Check(Named<CheckedListBox>(view, "cardGroupList"), "Sales");
            Named<Button>(view, "saveCardButton").PerformClick();

            var card = Service.GetIdCards(1).Single(c => c.Name == "Residence permit");
            Assert.Equal(IdCardSecurityFeature.Uv, card.SecurityFeatures);
            Assert.Equal(new[] { 1 }, Service.GetCardGroups(card.Id).Select(g => g.GroupId));

            Named<Button>(view, "newItemButton").PerformClick();
            Named<TextBox>(view, "itemNameBox").Text = "Photo";
            Check(Named<CheckedListBox>(view, "itemGroupList"), "Support");
            Named<Button>(view, "saveItemButton").PerformClick();
            var png = WritePng(40, 30);
            OnNextFileDialog(png);
            Named<Button>(view, "uploadImageButton").PerformClick();

            var item = Service.GetIdCardItems(card.Id).Single();
            Assert.Equal("Photo", item.Name);
            Assert.Equal(new[] { 2 }, Service.GetCardItemGroups(item.Id).Select(g => g.GroupId));
            Assert.EndsWith("40 x 30", Named<Label>(view, "itemImageLabel").Text);
            var media = kernel.Get<IMediaService>();
            using (var client = new WebClient())
            using (var image = Image.FromStream(new MemoryStream(client.DownloadData(media.BaseUrl + item.Image.TrimStart('/')))))
            {
                Assert.Equal(new Size(40, 30), image.Size);
            }

            OnNextDialog(dialog => Named<Button>(dialog, "buttonYes").PerformClick());
            Named<Button>(view, "deleteCardButton").PerformClick();
            Assert.DoesNotContain(Service.GetIdCards(1), c => c.Name == "Residence permit");
            Assert.Empty(Service.GetIdCardItems(card.Id));
            Assert.DoesNotContain(media.LoadMediaItems(new Zennonix.Empathy.Services.MediaClient.MediaQuery { TenantId = 1 }), m => m.ItemName.Contains("_IdCardId" + card.Id + "_"));
            File.Delete(png);
        }

        private static void Check(CheckedListBox list, string name)
        {
            for (var i = 0; i < list.Items.Count; i++)
            {
                if (list.GetItemText(list.Items[i]) == name)
                    list.SetItemChecked(i, true);
            }
        }

        private static string WritePng(int width, int height)
        {
            var path = Path.Combine(Path.GetTempPath(), "videoident-" + System.Guid.NewGuid().ToString("N") + ".png");
            using (var bitmap = new Bitmap(width, height))
                bitmap.Save(path, ImageFormat.Png);
            return path;
        }

        // Answers the next name question of the view.
        private static void OnNextName(string name)
        {
            OnNextDialog(dialog =>
            {
                Named<TextBox>(dialog, "nameBox").Text = name;
                Named<Button>(dialog, "okButton").PerformClick();
            });
        }

        // Answers Mono's own open-file dialog with the path.
        private static void OnNextFileDialog(string path)
        {
            OnNextDialog(dialog =>
            {
                All(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                All(dialog).OfType<Button>().First(b => b.Text == "Open").PerformClick();
            });
        }
    }
}
