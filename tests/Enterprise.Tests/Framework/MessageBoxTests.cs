using System;
using System.Linq;
using System.Windows.Forms;
using SoldeNex.Net.Core;
using Xunit;
using Zennonix.Empathy.Admin.Framework;

namespace Enterprise.Tests.Framework
{
    public class MessageBoxTests
    {
        [Fact]
        public void MessageBox_ShowsLocalizedTextsAndRemembersDontAskAgain()
        {
            var kernel = TestKernel.Create();
            var texts = (FakeLocalization)kernel.Get<ILocalizationService>();
            texts.Texts["QTitle"] = "Delete {0}?";
            var factory = kernel.Get<IMessageBoxFactory>();

            var box = factory.Create(MessageBoxIcon.Question, MessageBoxButtons.YesNo, "Q", 1);
            string seenTitle = null;
            TestKernel.OnNextDialog(f => { seenTitle = f.Text; f.DialogResult = DialogResult.No; });
            Assert.Equal(DialogResult.No, box.ShowDialog());
            Assert.Equal("Delete 1?", seenTitle);
            Assert.Equal("T:QHeader", box.Header);

            TestKernel.OnNextDialog(f =>
            {
                TestKernel.All(f).OfType<CheckBox>().Single().Checked = true;
                f.DialogResult = DialogResult.Yes;
            });
            Assert.Equal(DialogResult.Yes, AskRemembered(factory));
            // The second time nothing is shown: the remembered answer comes back.
            Assert.Equal(DialogResult.Yes, AskRemembered(factory));
            var skipped = (KeyValueList)((FakeAppSettings)kernel.Get<IAppSettings>()).Values["SkippedMessages"];
            Assert.Equal(6, skipped.GetValue("MessageBoxTests.AskRemembered", 0));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static DialogResult AskRemembered(IMessageBoxFactory factory)
        {
            return factory.Create(MessageBoxButtons.YesNo, "Q", 2).EnableSkip().ShowDialog();
        }

        [Fact]
        public void UserInteraction_AsksDeliversAndPicksFiles()
        {
            var kernel = TestKernel.Create();
            var ui = kernel.Get<IUserInteraction>();
            Assert.NotSame(ui, kernel.Get<IUserInteraction>());

            TestKernel.OnNextDialog(f => f.DialogResult = DialogResult.No);
            Assert.False(ui.Confirm("Ask"));
            Assert.Equal(DialogResult.No, ui.LastResult);

            string details = null, title = null;
            TestKernel.OnNextDialog(f =>
            {
                title = f.Text;
                details = TestKernel.All(f).OfType<TextBox>().Single().Text;
                f.DialogResult = DialogResult.OK;
            });
            ui.Deliver(new InvalidOperationException("broken"));
            Assert.Equal("T:GenericErrorTitle", title);
            Assert.Contains("broken", details);

            var dialog = (FakeFileDialog)kernel.Get<ISaveFileDialog>();
            dialog.Choice = "/tmp/out.csv";
            Assert.Equal("/tmp/out.csv", ui.Save("Export"));
            Assert.Equal("T:ExportTitle|T:ExportFilter|T:ExportExtension|T:ExportName", dialog.Shown);
            dialog.Result = DialogResult.Cancel;
            Assert.Null(ui.Load("Import"));
        }
    }
}
