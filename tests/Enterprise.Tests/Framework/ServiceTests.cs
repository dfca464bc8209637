/*
 * Exercises framework services with Windows Forms and the test kernel: the lock manager against
 * the in-memory lock table, owner-drawn list box rendering, bitmap recolouring and scoped
 * resolution. Row, RowRenderer and Disposable are small test doubles whose public fields or events
 * let the tests observe change notifications, draw calls and disposal. The lock and dialog checks
 * rely on the static tables of FakeSystemService and on TestKernel.OnNextDialog, so a dialog
 * handler has to be registered before the call that shows the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Ninject.Core.Logging;
using Xunit;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;

namespace Enterprise.Tests.Framework
{
    public class Row : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Touch raises PropertyChanged for Name without changing any value, so any redraw that
        /// follows can only come from the notification.
        /// </summary>
        public void Touch() { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name")); }
    }

    public class RowRenderer : IListBoxItemRenderer<Row>
    {
        /// <summary>
        /// Names in the order Draw was called; the tests clear it to see whether a later redraw
        /// happens.
        /// </summary>
        public readonly List<string> Drawn = new List<string>();
        /// <summary>
        /// A fixed height of 20 pixels, the height expected for a row without a multi-line
        /// description.
        /// </summary>
        public Size Measure(Row item) { return new Size(100, 20); }
        public void Draw(Row item, DrawItemEventArgs e) { Drawn.Add(item.Name); e.Graphics.DrawString(item.Name, e.Font, Brushes.Black, e.Bounds); }
    }

    public class Disposable : IDisposable
    {
        public bool Disposed;
        public void Dispose() { Disposed = true; }
    }

    public class ServiceTests
    {
        [Fact]
        public void LockManager_LocksRenewsUnlocksAndBlamesTheHolder()
        {
            var kernel = TestKernel.Create();
            var key = Guid.NewGuid().ToString();
            var manager = new LockManager(100)
            {
                AppSettings = kernel.Get<IAppSettings>(),
                SystemService = kernel.Get<ISystemService>(),
                UserInteraction = kernel.Get<IUserInteraction>(),
                Logger = kernel.Get<ILogger>(),
                LocalizationService = kernel.Get<ILocalizationService>(),
            };

            // A null result means the lock was granted, because the fake returns null when the
            // caller is the holder.
            Assert.Null(manager.Lock(key));
            Thread.Sleep(450);
            // Counts every recorded Lock call for the key, the first one included, under the same
            // lock the fake takes, since the renewals run while this thread sleeps.
            Func<int> renewals = () => { lock (FakeSystemService.Holders) return FakeSystemService.LockCalls.Count(k => k == key); };
            // At least three calls within 450 ms shows that the manager renews the lock by itself
            // after taking it.
            Assert.True(renewals() >= 3);
            manager.Unlock(key);
            Assert.False(FakeSystemService.Holders.ContainsKey(key));
            // The count taken after Unlock must not grow over the next 300 ms, which shows that
            // renewal stopped.
            var afterUnlock = renewals();
            Thread.Sleep(300);
            Assert.Equal(afterUnlock, renewals());

            // Another client already holds this key, so the fake answers the manager's Lock with
            // "client-2" and the manager has to report the conflict.
            lock (FakeSystemService.Holders) FakeSystemService.Holders[key + "b"] = "client-2";
            string header = null;
            // This is registered before LockAndBlame because that call blocks in a modal dialog;
            // the handler reads the dialog's information label and then closes the dialog with OK.
            TestKernel.OnNextDialog(f => { header = TestKernel.All(f).OfType<Label>().Single(l => l.Name == "labelInformation").Text; f.DialogResult = DialogResult.OK; });
            Assert.False(manager.LockAndBlame(key + "b"));
            Assert.Equal("Locked by client client-2. Try again later.", header);
        }

        [Fact]
        public void ListBoxRenderer_DrawsItemsWithTallerMultiLineRows()
        {
            using (var form = new Form())
            {
                var listBox = new ListBox { Dock = DockStyle.Fill };
                form.Controls.Add(listBox);
                var renderer = new RowRenderer();
                var rows = new[] { new Row { Name = "one" }, new Row { Name = "two", Description = "l1\nl2" } };
                var content = new ListBoxContentRenderer<Row>(listBox, renderer) { Content = rows };
                form.Show();
                Application.DoEvents();

                // Setting Content switches the list box to owner-drawn rows of variable height and
                // fills its items.
                Assert.Equal(DrawMode.OwnerDrawVariable, listBox.DrawMode);
                Assert.Equal(2, listBox.Items.Count);
                Assert.Equal(20, listBox.GetItemHeight(0));
                // The row with a two-line Description is taller than the 20 pixels the renderer
                // measures.
                Assert.Equal(32, listBox.GetItemHeight(1));
                Assert.Contains("two", renderer.Drawn);

                renderer.Drawn.Clear();
                // Only the first row's change notification reaches the renderer here, and pumping
                // messages lets the redraw run.
                rows[0].Touch();
                Application.DoEvents();
                Assert.Contains("one", renderer.Drawn);

                // Null content empties the list box.
                content.Content = null;
                Assert.Empty(listBox.Items);
            }
        }

        [Fact]
        public void BitmapManipulator_RecoloursACopy()
        {
            var kernel = TestKernel.Create();
            var source = new Bitmap(2, 1);
            source.SetPixel(0, 0, Color.FromArgb(0x10, 0x20, 0x30));
            source.SetPixel(1, 0, Color.FromArgb(0x01, 0x02, 0x03));
            // The map is keyed by 0xRRGGBB values without alpha: the first pixel matches and is
            // replaced, and the second has no entry.
            var result = kernel.Get<IBitmapManipulator>().ChangeColors(source, new Dictionary<int, int> { { 0x102030, 0xAABBCC } });

            Assert.Equal(Color.FromArgb(0xAA, 0xBB, 0xCC).ToArgb(), result.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.FromArgb(0x01, 0x02, 0x03).ToArgb(), result.GetPixel(1, 0).ToArgb());
            // The source bitmap keeps its colour, so ChangeColors works on a copy.
            Assert.Equal(Color.FromArgb(0x10, 0x20, 0x30).ToArgb(), source.GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void ScopeExecutor_ReleasesWhatTheScopeCreated()
        {
            var kernel = TestKernel.Create();
            Disposable inside = null;
            // Objects resolved through the scope are disposed when Execute returns.
            kernel.Get<IScopeExecutor>().Execute(scope => inside = scope.Get<Disposable>());
            Assert.True(inside.Disposed);
            // A Disposable resolved from the kernel itself is a separate instance and stays
            // undisposed.
            Assert.False(kernel.Get<Disposable>().Disposed);
        }
    }
}
