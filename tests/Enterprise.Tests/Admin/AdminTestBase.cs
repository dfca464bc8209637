using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Ninject.Core;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Admin.ApplicationLogic;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.ConfigurationClient;
using Zennonix.Empathy.Services.SecurityClient;
using Zennonix.Empathy.Services.StandIn;

namespace Enterprise.Tests.Admin
{
    // Starts the admin program as Program.CreateKernel composes it, behind the licence check, and
    // drives its forms: pumping messages, answering dialogs, finding controls.
    public abstract class AdminTestBase : IDisposable
    {
        protected readonly string settingsFile = Path.Combine(Path.GetTempPath(), "admin-settings-" + Guid.NewGuid().ToString("N") + ".xml");
        protected IKernel kernel;
        protected MainForm form;

        protected IMainPresenter Presenter { get { return kernel.Get<IMainPresenter>(); } }

        protected void Start(string user = "admin")
        {
            AppSettings.FileName = settingsFile;
            ServiceConfiguration.Username = user;
            ServiceConfiguration.Password = user;
            ServerStore.Reload();
            // No EnterpriseInsight server runs here, so no tenant names one: its error would show a
            // message box in whichever test pumps messages next.
            ServerStore.Shared.DeleteWhere<TenantParameter>(p => p.Name == "InsightUrl");
            // Mono's WindowsFormsSynchronizationContext sends through one control, made on the first
            // thread that used it; a test xunit runs on another thread would wait on it for ever, so
            // the control is made anew on this test's thread.
            var invokeControl = typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            if (((Control)invokeControl.GetValue(null)).InvokeRequired)
            {
                var control = new Control();
                control.CreateControl();
                invokeControl.SetValue(null, control);
            }
            kernel = Program.CreateKernel();
            form = (MainForm)kernel.Get<IApplicationContext>().MainForm;
            form.Show();
            Pump(() => false, 100);
        }

        // Starts as an agent of tenant 1 (the password is the name) whose one role grants the targets.
        protected void StartWithRole(string user, string role, params SystemTarget[] targets)
        {
            Start(user);
            var security = kernel.Get<ISecurityService>();
            var savedRole = new Role { Name = role, TenantId = 1 };
            security.SaveRole(savedRole);
            security.UpdateRoleRights(savedRole.Id, new RoleRights { Targets = targets }, null);
            var savedUser = new User { Name = user, Password = user, UserType = UserType.Agent };
            security.SaveUserToTenant(savedUser, 1);
            security.UpdateUserRights(savedUser.Id, new UserRights { Roles = new[] { savedRole.Id } }, null);
        }

        // Connects (without the licence step) and opens the document of a channel.
        protected T Open<T>(string channel, string user = "admin") where T : Control
        {
            Start(user);
            Presenter.Broadcast("Connection.Established");
            Presenter.Broadcast(channel);
            Pump(() => false, 50);
            return form.DockPanel.Contents.OfType<T>().Single();
        }

        public virtual void Dispose()
        {
            if (form != null && !form.IsDisposed)
            {
                form.Close();
                form.Dispose();
            }
            File.Delete(settingsFile);
        }

        protected static bool Pump(Func<bool> condition, int milliseconds)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return true;
        }

        // Acts on the next modal dialog from a timer running in its loop.
        protected static void OnNextDialog(Action<Form> act)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (dialog == null) return;
                timer.Stop();
                timer.Dispose();
                act(dialog);
            };
            timer.Start();
        }

        // Closes the next dialog (a message) with OK; the function gives the texts it showed.
        protected static Func<string> OnNextMessage()
        {
            string texts = null;
            OnNextDialog(dialog =>
            {
                texts = string.Join("|", All(dialog).Select(c => c.Text));
                dialog.DialogResult = DialogResult.OK;
            });
            return () => texts;
        }

        // Answers Mono's own open- or save-file dialog with the path; then, if given, acts on the
        // dialog after it.
        protected static void OnNextFileDialog(string path, Action<Form> next = null)
        {
            OnNextDialog(dialog =>
            {
                All(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
                ((Button)dialog.AcceptButton).PerformClick();
                if (next != null)
                    OnNextDialog(next);
            });
        }

        protected static IEnumerable<Control> All(Control root)
        {
            return root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        // Checks (or unchecks) the item shown as the text; a view may take the change in a posted call.
        protected static void Check(CheckedListBox list, string text, bool check = true)
        {
            list.SetItemChecked(Enumerable.Range(0, list.Items.Count).Single(i => list.GetItemText(list.Items[i]) == text), check);
            Pump(() => false, 50);
        }

        // The control of a view with the given Name.
        protected static T Named<T>(Control root, string name) where T : Control
        {
            return All(root).OfType<T>().Single(c => c.Name == name);
        }
    }
}
