/*
 * Tests the message box factory and IUserInteraction through scripted dialogs. Each test registers
 * an OnNextDialog callback before the call that shows a dialog; the callback reads the form and
 * sets DialogResult, which closes it. An answer given with the skip box ticked is kept in the app
 * settings list "SkippedMessages". Its key is the name of the class and method that showed the
 * box, so the next call from that method returns the stored answer without showing anything.
 */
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
            // The dialog's title is the first text argument given to "CustomMessage".
            Assert.Equal("Delete 1?", seenTitle);
            Assert.Equal("Header", box.Header);

            TestKernel.OnNextDialog(f =>
            {
                // EnableSkip adds one check box, and ticking it is what makes the answer
                // remembered.
                TestKernel.All(f).OfType<CheckBox>().Single().Checked = true;
                f.DialogResult = DialogResult.Yes;
            });
            Assert.Equal(DialogResult.Yes, AskRemembered(factory));
            // The second time nothing is shown: the remembered answer comes back.
            Assert.Equal(DialogResult.Yes, AskRemembered(factory));
            var skipped = kernel.Get<IAppSettings>().Get<KeyValueList>("SkippedMessages");
            // The answer is stored under the caller's class and method name as the number of its
            // DialogResult, and Yes is 6.
            Assert.Equal(6, skipped.GetValue("MessageBoxTests.AskRemembered", 0));
        }

        [Fact]
        public void MessageBox_ShowsItsButtonsBelowTheTextAndGrowsToFitALongText()
        {
            var factory = TestKernel.Create().Get<IMessageBoxFactory>();
            foreach (var information in new[] { "Short.", string.Join(" ", Enumerable.Repeat("A long information text.", 40)) })
            {
                System.Drawing.Rectangle client = System.Drawing.Rectangle.Empty, text = client;
                System.Drawing.Rectangle[] buttons = null;
                TestKernel.OnNextDialog(f =>
                {
                    // Maps a control's client area into the form's client coordinates, so
                    // rectangles of nested controls can be compared.
                    Func<Control, System.Drawing.Rectangle> bounds = c => f.RectangleToClient(c.RectangleToScreen(c.ClientRectangle));
                    client = f.ClientRectangle;
                    text = bounds(TestKernel.All(f).Single(c => c.Text == information));
                    buttons = TestKernel.All(f).OfType<Button>().Where(b => b.Visible).Select(bounds).ToArray();
                    f.DialogResult = DialogResult.No;
                });
                factory.Create(MessageBoxIcon.Question, MessageBoxButtons.YesNo, "CustomMessage", "T", "Header", information).ShowDialog();
                Assert.Equal(2, buttons.Length);
                // For both the short text and the 40-sentence text, each visible button must lie
                // inside the client area and start at or below the text's bottom.
                Assert.All(buttons, b => Assert.True(client.Contains(b) && b.Top >= text.Bottom, b + " in " + client + " below " + text));
            }
        }

        /// <summary>
        /// Kept out of inlining so the calling method, which names the stored key, is the same on
        /// both calls.
        /// </summary>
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
            // IUserInteraction is not a singleton: each Get returns a new instance.
            Assert.NotSame(ui, kernel.Get<IUserInteraction>());

            TestKernel.OnNextDialog(f => f.DialogResult = DialogResult.No);
            Assert.False(ui.Confirm("Ask"));
            // LastResult keeps the raw result behind the bool that Confirm returned.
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
            // The delivered exception's message appears in the dialog's only TextBox.
            Assert.Contains("broken", details);

            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "out.csv");
            TestKernel.OnNextDialog(f => TestKernel.ChooseFile(f, file));
            Assert.Equal(file, ui.Save("Export"));
            TestKernel.OnNextDialog(f => f.DialogResult = DialogResult.Cancel);
            // Cancelling the file dialog makes Load return null instead of a path.
            Assert.Null(ui.Load("Import"));
        }
    }
}
