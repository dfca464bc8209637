using System.Linq;
using System.Windows.Forms;
using Ninject.Core;
using Xunit;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Services;

namespace Enterprise.Tests.Admin
{
    // The media documents and the configuration documents built on media items, behind the licence check.
    public class MediaTests : AdminTestBase
    {
        [Fact]
        public void StaticContentItemIsShownRenamedAndDeleted()
        {
            var view = Open<StaticContentEditorView>("View.StaticContentEditor");
            var list = Named<ListBox>(view, "itemList");
            Assert.True(Pump(() => list.Items.Count > 0, 5000));
            list.SelectedIndex = 0;
            Assert.Equal("http://127.0.0.1/empathy/static-content/default/logo.png", Named<TextBox>(view, "addressBox").Text);
            Assert.Equal(16, Named<PictureBox>(view, "mediaImage").Image.Width);

            Named<TextBox>(view, "nameBox").Text = "banner.png";
            Named<Button>(view, "saveButton").PerformClick();
            var media = kernel.Get<IMediaService>();
            Assert.Equal("banner.png", media.GetMediaItemById(1).Name);
            Assert.Equal("banner.png", list.Items.Cast<object>().Single().ToString());

            Named<Button>(view, "deleteButton").PerformClick();
            Assert.Null(media.GetMediaItemById(1));
            Assert.Empty(list.Items);
        }
    }
}
