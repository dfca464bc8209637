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
            var factory = kernel.Get<IMessageBoxFactory>();

            // The texts of "CustomMessage" are its arguments: title, header, information.
            var box = factory.Create(MessageBoxIcon.Question, MessageBoxButtons.YesNo, "CustomMessage", "Delete 1?", "Header", "Info");
            string seenTitle = null;
            TestKernel.OnNextDialog(f => { seenTitle = f.Text; f.DialogResult = DialogResult.No; });
            Assert.Equal(DialogResult.No, box.ShowDialog());
            Assert.Equal("Delete 1?", seenTitle);
            Assert.Equal("Header", box.Header);

            TestKernel.OnNextDialog(f =>
            {
                TestKernel.All(f).OfType<CheckBox>().Single().Checked = true;
                f.DialogResult = DialogResult.Yes;
            });
            Assert.Equal(DialogResult.Yes, AskRemembered(factory));
            // The second time nothing is shown: the remembered answer comes back.
            Assert.Equal(DialogResult.Yes, AskRemembered(factory));
            var skipped = kernel.Get<IAppSettings>().Get<KeyValueList>("SkippedMessages");
            Assert.Equal(6, skipped.GetValue("MessageBoxTests.AskRemembered", 0));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static DialogResult AskRemembered(IMessageBoxFactory factory)
        {
            return factory.Create(MessageBoxButtons.YesNo, "CustomMessage", "Q", "", "").EnableSkip().ShowDialog();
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
            Assert.Equal("Empathy Administrator", title);
            Assert.Contains("broken", details);

            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "out.csv");
            TestKernel.OnNextDialog(f => TestKernel.ChooseFile(f, file));
            Assert.Equal(file, ui.Save("Export"));
            TestKernel.OnNextDialog(f => f.DialogResult = DialogResult.Cancel);
            Assert.Null(ui.Load("Import"));
        }
    }
}
