/*
 * Tests of the admin main window drive the composed container and main form through broadcast
 * command strings, then check docked contents, dialogs, saved settings and the shared server
 * store. Each test first calls Start or StartWithRole from the base class, which provide kernel,
 * form and Presenter. The dock-layout test closes the first form and builds a second kernel with
 * Program.CreateKernel. Dialogs are answered by a handler passed to OnNextDialog before the action
 * that shows them, so the handler is registered before the modal dialog blocks that call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Ninject.Core;
using Ninject.Framework.WinForms;
using SoldeNex.Net.Core.Log;
using Xunit;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Admin.ApplicationLogic;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.SecurityClient;
using Zennonix.Empathy.Services.StandIn;

namespace Enterprise.Tests.Admin
{
    // The admin program as Program.CreateKernel composes it, behind the licence check.
    public class AdminTests : AdminTestBase
    {
        [Fact]
        public void KernelResolvesEveryBoundViewAndPresenter()
        {
            Start();
            // Start must show the same form that the presenter reports as its main window.
            Assert.Same(form, Presenter.MainForm);
            Assert.IsType<StartPageView>(kernel.Get<IStartPageView>());
            Assert.IsType<LogView>(kernel.Get<ILogView>());
            Assert.IsType<SplashView>(kernel.Get<ISplashView>());
            // Documents open once connected, with a tenant selected.
            Presenter.Broadcast("Connection.Established");
            // Reflection collects every concrete class in the presenter assembly that implements
            // IPresenter.
            var presenters = typeof(MainPresenter).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(IPresenter).IsAssignableFrom(t));
            // Each interface that such a class implements and that itself derives from IPresenter
            // must resolve to exactly that class. IPresenter itself is skipped because several
            // classes share it.
            foreach (var type in presenters)
                foreach (var presenterInterface in type.GetInterfaces().Where(i => i != typeof(IPresenter) && typeof(IPresenter).IsAssignableFrom(i)))
                {
                    var presenter = kernel.Get(presenterInterface);
                    Assert.IsType(type, presenter);
                    // Each checked instance is handed back to the kernel with Release before the
                    // next interface is resolved.
                    kernel.Release(presenter);
                }
        }

        [Fact]
        public void StartPageShowsTenantAndTilesFollowingAccess()
        {
            // A tenant administrator who may edit users only.
            StartWithRole("clerk", "Clerks", SystemTarget.Administrator, SystemTarget.Users);

            // Sent from the connecting thread, as EstablishConnection does.
            ThreadPool.QueueUserWorkItem(_ => Presenter.Broadcast("Connection.Established"));
            // Pump gets the condition and 5000 as its limit, and the assertion fails unless Pump
            // returns true. The broadcast comes from a pool thread, so the contents may appear
            // only some time after the call.
            Assert.True(Pump(() => form.DockPanel.Contents.Count > 0, 5000));

            var page = form.StartPageView;
            Assert.Same(form.DockPanel, page.DockPanel);
            Assert.False(page.IsHidden);
            // The start page shows the tenant's name, Default, in a label.
            Assert.Contains(All(page), c => c is Label && c.Text == "Default");
            // Tiles are buttons keyed by their Tag, which is the broadcast command they open.
            // ToDictionary throws if two tiles share a tag.
            var tiles = All(page).OfType<Button>().ToDictionary(b => (string)b.Tag, b => b.Visible);
            Assert.True(tiles["View.UserEditor"]);
            Assert.False(tiles["View.TenantEditor"]);
            Assert.False(tiles["View.Security"]);
            // The second top-level item is taken as the View menu. Its tagged items are read
            // through Available rather than Visible, because a ToolStripItem's Visible is also
            // false while its drop-down is closed.
            var viewMenu = (ToolStripMenuItem)form.MainMenuStrip.Items[1];
            var items = viewMenu.DropDownItems.Cast<ToolStripItem>().Where(i => i.Tag != null).ToDictionary(i => (string)i.Tag, i => i.Available);
            Assert.True(items["View.UserEditor"]);
            Assert.False(items["View.TenantEditor"]);

            // Help.StartPage hides and shows it again.
            Presenter.Broadcast("Help.StartPage");
            // The same command toggles the page, so two broadcasts return it to shown.
            Assert.True(page.IsHidden);
            Presenter.Broadcast("Help.StartPage");
            Assert.False(page.IsHidden);
        }

        /// <summary>
        /// This is a view type known only to the test, so FocusDocument is exercised with a
        /// document that no presenter creates.
        /// </summary>
        public interface INoteView { string Note { get; } }

        public class NoteView : WeifenLuo.WinFormsUI.Docking.DockContent, INoteView
        {
            public string Note { get; set; }
        }

        [Fact]
        public void FocusDocumentKeepsOneDocumentPerViewType()
        {
            Start();
            var created = 0;
            // The creator counts its calls and names each note after the count, so the first note
            // is "n1".
            Func<INoteView> creator = () => { created++; return new NoteView { Note = "n" + created }; };
            var first = Presenter.FocusDocument(creator);
            // The second call must return the first document without calling the creator again, so
            // created stays at 1.
            Assert.Same(first, Presenter.FocusDocument(creator));
            Assert.Equal(1, created);
            // The focused document is docked in the document area.
            Assert.Equal(WeifenLuo.WinFormsUI.Docking.DockState.Document, ((NoteView)first).DockState);
            // FindAllDocuments filters open documents of the view type by the predicate. A note
            // that matches nothing gives an empty result.
            Assert.Same(first, Presenter.FindAllDocuments<INoteView>(v => v.Note == "n1").Single());
            Assert.Empty(Presenter.FindAllDocuments<INoteView>(v => v.Note == "other"));
        }

        [Fact]
        public void HelpAboutOpensTheAboutBox()
        {
            Start();
            Form shown = null;
            string texts = null;
            // The handler records the about box and its control texts, then closes the box by
            // setting DialogResult.
            OnNextDialog(dialog =>
            {
                shown = dialog;
                texts = string.Join("|", All(dialog).Select(c => c.Text));
                dialog.DialogResult = DialogResult.OK;
            });
            Presenter.Broadcast("Help.About");
            Assert.IsType<SplashView>(shown);
            // The box must show the version from the app settings.
            Assert.Contains("Version " + kernel.Get<IAppSettings>().Version, texts);
            // After the modal box closes, it must also be disposed.
            Assert.True(shown.IsDisposed);
        }

        [Fact]
        public void LogWindowShowsLoggedLinesAndFiltersThem()
        {
            Start();
            Presenter.Broadcast("View.Log");
            var log = form.LogView;
            Assert.Same(form.DockPanel, log.DockPanel);
            // Lines written to the MergedLog resolved from the kernel must show up in the log
            // window.
            kernel.Get<MergedLog>().Warn("disk almost full");
            kernel.Get<MergedLog>().Info("tenant loaded");
            var list = All(log).OfType<ListView>().Single();
            // Each row is read as the text of sub-item 1 and sub-item 3 joined by a space. For the
            // warning this gives "Warn disk almost full".
            Func<string[]> lines = () => list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text + " " + i.SubItems[3].Text).ToArray();
            Assert.Contains("Warn disk almost full", lines());
            Assert.Contains("Info tenant loaded", lines());

            var toolItems = All(log).OfType<ToolStrip>().Single().Items;
            // The filter "DISK" matches "disk" regardless of case, and leaves only the warning.
            toolItems.OfType<ToolStripTextBox>().Single().Text = "DISK";
            Assert.Equal(new[] { "Warn disk almost full" }, lines());
            toolItems.OfType<ToolStripTextBox>().Single().Text = "";
            // The filter is cleared first, so only the Warnings button hides the warning line
            // here.
            toolItems.OfType<ToolStripButton>().Single(b => b.Text == "Warnings").PerformClick();
            Assert.DoesNotContain("Warn disk almost full", lines());
            Assert.Contains("Info tenant loaded", lines());
            // Clear empties the list.
            toolItems.OfType<ToolStripButton>().Single(b => b.Text == "Clear").PerformClick();
            Assert.Empty(lines());
        }

        [Fact]
        public void DockLayoutSavedOnCloseIsRestoredAfterConnecting()
        {
            Start();
            Presenter.Broadcast("Connection.Established");
            Presenter.Broadcast("View.Log");
            // Closing the form with the log window open is expected to save the dock layout.
            form.Close();

            // A new kernel and form stand for the next start. The panel stays empty until the
            // connection broadcast restores the saved layout.
            kernel = Program.CreateKernel();
            form = (MainForm)kernel.Get<IApplicationContext>().MainForm;
            form.Show();
            Assert.Empty(form.DockPanel.Contents);
            Presenter.Broadcast("Connection.Established");
            // After restore, the log is docked at the bottom and the start page sits in the
            // document area.
            Assert.Equal(WeifenLuo.WinFormsUI.Docking.DockState.DockBottom, form.LogView.DockState);
            Assert.Equal(WeifenLuo.WinFormsUI.Docking.DockState.Document, form.StartPageView.DockState);
        }

        [Fact]
        public void EstablishConnectionEndsAtTheLicenceRefusalAndCloses()
        {
            Start();
            var clientId = kernel.Get<IAppSettings>().ClientId;
            string texts = null;
            OnNextDialog(dialog =>
            {
                texts = string.Join("|", All(dialog).Select(c => c.Text));
                dialog.DialogResult = DialogResult.OK;
            });
            // Pump waits with 15000 as its limit for the form to be disposed. The message handler
            // closes the error dialog with OK.
            Presenter.EstablishConnection();
            Assert.True(Pump(() => form.IsDisposed, 15000), "the main form stayed open");
            Assert.Contains("The connection to the Empathy server failed.", texts);
            // The refusal names the missing Administrator licence.
            Assert.Contains("No 'Administrator' licence", texts);
            // Activated, then released when the form closed.
            Assert.False(ServerStore.Shared.ActiveClients.ContainsKey(clientId));
            // The layout is also saved on this path.
            Assert.NotNull(new AppSettings().Get<DockLayout>("MainFormLayout"));
        }

        [Fact]
        public void SettingsKeepTheClientIdAndValuesAcrossStarts()
        {
            // Settings are pointed at the test's own file, so saved values and the client id do
            // not leak between tests.
            AppSettings.FileName = settingsFile;
            var first = new AppSettings();
            // An unknown key gives null.
            Assert.Null(first.Get<DockLayout>("Missing"));
            var layout = new DockLayout { Xml = "<DockPanel FormatVersion=\"1.0\" />" };
            first.Set("MainFormLayout", layout);
            // The test expects the second instance to read 1.1, so a change to the object after
            // Set must still reach Save.
            layout.Xml = "<DockPanel FormatVersion=\"1.1\" />";
            first.Set("MainFormSize", new System.Drawing.Size(300, 200));
            first.Save();

            var second = new AppSettings();
            // The client id is read back from the saved file, so both instances agree.
            Assert.Equal(first.ClientId, second.ClientId);
            Assert.Equal("<DockPanel FormatVersion=\"1.1\" />", second.Get<DockLayout>("MainFormLayout").Xml);
            Assert.Equal(new System.Drawing.Size(300, 200), second.Get<System.Drawing.Size>("MainFormSize"));
            File.Delete(settingsFile);
            // With the file deleted, a new instance has a different client id.
            Assert.NotEqual(first.ClientId, new AppSettings().ClientId);
        }
    }
}
