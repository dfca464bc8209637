/*
 * Tests saving and restoring form state, dock layout and user settings through persisters that the
 * kernel injects into the classes declared here. Settings keys are built from the form's Name or
 * the control's type name plus a suffix: "MainFormSize", "MainFormLocation", "DockFormLayout" and
 * "SettingsPanelUserSettings". A second object resolved from the same kernel is used to check that
 * the state comes back.
 */
using System.Drawing;
using System.Windows.Forms;
using Ninject.Core;
using SoldeNex.Net.Core;
using WeifenLuo.WinFormsUI.Docking;
using Xunit;
using Zennonix.Empathy.Admin.Framework;

namespace Enterprise.Tests.Framework
{
    public class PersistedForm : Form
    {
        /// <summary>
        /// The Name "MainForm" is the prefix of the keys that store the size and location.
        /// </summary>
        public PersistedForm() { Name = "MainForm"; }

        [Inject]
        public IFormStatePersister Persister { get; set; }
    }

    public class LogView : DockContent
    {
    }

    public class DockForm : Form
    {
        public readonly DockPanel DockPanel = new DockPanel { Dock = DockStyle.Fill, Theme = new DefaultDockTheme() };

        public DockForm()
        {
            Name = "DockForm";
            IsMdiContainer = true;
            Controls.Add(DockPanel);
        }

        /// <summary>
        /// The saved layout XML names the content type LogView, and the layout is restored by
        /// matching contents of that type.
        /// </summary>
        public LogView LogView { get; } = new LogView { Text = "Log" };

        [Inject]
        public IDockLayoutPersister Layout { get; set; }
    }

    public class SettingsPanel : UserControl
    {
        [Inject]
        public IUserSettings Settings { get; set; }
    }

    public class SettingsHolder
    {
        [Inject]
        public IUserSettings Settings { get; set; }
    }

    public class PersistenceTests
    {
        [Fact]
        public void FormState_SavedOnCloseAndRestored()
        {
            var kernel = TestKernel.Create();
            var form = kernel.Get<PersistedForm>();
            // With a manual start position the set location is used; the location is read again
            // after DoEvents, since the shown window may have moved.
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(40, 50);
            form.ClientSize = new Size(300, 200);
            form.Show();
            Application.DoEvents();
            var location = form.Location;
            // Closing the form is what writes the size and location into the app settings.
            form.Close();

            var settings = kernel.Get<IAppSettings>();
            Assert.Equal(new Size(300, 200), settings.Get<Size>("MainFormSize"));
            Assert.Equal(location, settings.Get<Point>("MainFormLocation"));

            // The new instance gets the saved state applied when the kernel injects its persister,
            // before it is shown.
            var again = kernel.Get<PersistedForm>();
            Assert.Equal(FormStartPosition.Manual, again.StartPosition);
            Assert.Equal(location, again.Location);
            Assert.Equal(new Size(300, 200), again.ClientSize);
            again.Dispose();
        }

        [Fact]
        public void DockLayout_SavedAndRestored()
        {
            var kernel = TestKernel.Create();
            var form = kernel.Get<DockForm>();
            form.Show();
            form.LogView.Show(form.DockPanel, DockState.DockRight);
            Application.DoEvents();
            // The layout is saved explicitly through the persister; closing the form does not save
            // it.
            form.Layout.Save(form.DockPanel);
            form.Close();

            var layout = kernel.Get<IAppSettings>().Get<DockLayout>("DockFormLayout");
            Assert.StartsWith("<DockPanel ", layout.Xml);
            Assert.Contains("LogView", layout.Xml);

            var again = kernel.Get<DockForm>();
            again.Show();
            // The layout is loaded after Show, so the docked content is restored into a live
            // panel.
            again.Layout.Load(again.DockPanel);
            Application.DoEvents();
            Assert.Equal(DockState.DockRight, again.LogView.DockState);
            again.Close();
        }

        [Fact]
        public void UserSettings_PerControlTypeSavedOnDispose()
        {
            var kernel = TestKernel.Create();
            var panel = kernel.Get<SettingsPanel>();
            panel.Settings.Set("Flag", true);
            panel.Settings.Set("Width", 120);
            Assert.True(panel.Settings.Get("Flag", false));
            Assert.True(panel.Settings.IsSet("Flag"));
            Assert.Equal(120, panel.Settings.Get("Width", 0));
            panel.Dispose();

            // Stored and saved: a fresh read of the settings file has it.
            var stored = new Zennonix.Empathy.Admin.AppSettings().Get<KeyValueList>("SettingsPanelUserSettings");
            Assert.Equal("120", stored["Width"]);
            Assert.Equal(120, kernel.Get<SettingsPanel>().Settings.Get("Width", 0));
        }

        [Fact]
        public void UserSettings_OutsideAControlStayInMemory()
        {
            var kernel = TestKernel.Create();
            var holder = kernel.Get<SettingsHolder>();
            holder.Settings.Set("Flag", true);
            Assert.True(holder.Settings.IsSet("Flag"));
            kernel.Get<IAppSettings>().Save();
            // Settings of an object that is not a Control stay in memory, so a save writes no
            // "<Setting " element.
            Assert.DoesNotContain("<Setting ", System.IO.File.ReadAllText(Zennonix.Empathy.Admin.AppSettings.FileName));
        }
    }
}
