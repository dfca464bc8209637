/*
 * Composes the admin program's kernel for application logic tests from the program's own modules
 * plus one that binds settings, texts, file dialogs and an application context double that needs
 * no window. Settings go to one temp file per test run, the service credentials are set from the
 * user name, and the service store can be reloaded for a fresh start. WaitFor lets tests poll for
 * results that arrive on background deliveries.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Ninject.Core;
using Ninject.Core.Behavior;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Admin.ApplicationLogic;
using Zennonix.Empathy.Admin.ApplicationLogic.EnterpriseInsight;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.StandIn;

namespace Enterprise.Tests.ApplicationLogic
{
    // The program's settings (in a file of the test run), texts and file dialogs, with an application context double.
    public class ProgramServicesModule : StandardModule
    {
        public override void Load()
        {
            // Settings, texts and the context are singletons within one kernel; the dialog
            // adapters are created anew on every request.
            Bind<IAppSettings>().To<AppSettings>().Using<SingletonBehavior>();
            Bind<ILocalizationService>().To<LocalizationService>().Using<SingletonBehavior>();
            Bind<IApplicationContext>().To<ApplicationContextDouble>().Using<SingletonBehavior>();
            Bind<ISaveFileDialog>().To<SaveFileDialogAdapter>();
            Bind<ILoadFileDialog>().To<LoadFileDialogAdapter>();
        }
    }

    public static class AppKernel
    {
        /// <summary>
        /// Static, so every kernel of one test run shares this one settings file.
        /// </summary>
        private static readonly string SettingsFile = Path.Combine(Path.GetTempPath(), "applicationlogic-settings-" + Guid.NewGuid().ToString("N") + ".xml");

        // The kernel as the program composes it, signed in as the given user, by default on a fresh stand-in store.
        public static IKernel Create(string userName = "admin", bool reload = true)
        {
            // The user name also serves as the password.
            ServiceConfiguration.Username = userName;
            ServiceConfiguration.Password = userName;
            // Passing reload as false keeps the store's data from an earlier kernel.
            if (reload) ServerStore.Reload();
            // Set before the kernel is composed, so the settings it binds use the test file.
            AppSettings.FileName = SettingsFile;
            return new StandardKernel(new MessageBrokerModule(), new LoggerModule(), new FrameworkModule(), new SystemModule(),
                new EmpathyServicesModule(), new EnterpriseInsightModule(), new ProgramServicesModule());
        }

        // Polls until the condition holds (background deliveries), at most five seconds.
        public static bool WaitFor(Func<bool> condition)
        {
            // Polls every 20 ms and returns false, without throwing, once five seconds pass,
            // leaving the assert to the caller.
            var end = DateTime.UtcNow.AddSeconds(5);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }

    public class ApplicationContextDouble : IApplicationContext
    {
        /// <summary>
        /// There is no main form; the clipboard, keys, processes and shutdown members do nothing.
        /// </summary>
        public Form MainForm { get { return null; } }
        public bool RestartRequested { get; set; }
        /// <summary>
        /// Runs the action at once on the calling thread, so no message loop is needed.
        /// </summary>
        public void Invoke(Action action) { action(); }
        public void Shutdown() { }
        public void UnhandledLoop() { }
        public Button CreateCommandButton(string text, string information) { return new Button { Text = text }; }
        public void CopyToClipboard(string text) { }
        public string PasteFromClipboard() { return null; }
        public void SendKeys(string keys) { }
        public void CloseMainForm() { }
        public void StartProcess(string fileName) { }
    }
}
