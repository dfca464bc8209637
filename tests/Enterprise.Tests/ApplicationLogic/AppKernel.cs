using System;
using System.Threading;
using System.Windows.Forms;
using Ninject.Core;
using Ninject.Core.Behavior;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin.ApplicationLogic;
using Zennonix.Empathy.Admin.ApplicationLogic.EnterpriseInsight;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;
using Zennonix.Empathy.Services.StandIn;

namespace Enterprise.Tests.ApplicationLogic
{
    // Doubles for the framework interfaces nothing in 001-003 implements yet.
    public class DoublesModule : StandardModule
    {
        public override void Load()
        {
            Bind<IAppSettings>().To<AppSettingsDouble>().Using<SingletonBehavior>();
            Bind<ILocalizationService>().To<LocalizationDouble>().Using<SingletonBehavior>();
            Bind<IApplicationContext>().To<ApplicationContextDouble>().Using<SingletonBehavior>();
            Bind<ISaveFileDialog>().To<FileDialogDouble>();
            Bind<ILoadFileDialog>().To<FileDialogDouble>();
        }
    }

    public static class AppKernel
    {
        // The kernel as the program composes it, signed in as the given user, by default on a fresh stand-in store.
        public static IKernel Create(string userName = "admin", bool reload = true)
        {
            ServiceConfiguration.Username = userName;
            ServiceConfiguration.Password = userName;
            if (reload) ServerStore.Reload();
            return new StandardKernel(new MessageBrokerModule(), new LoggerModule(), new FrameworkModule(), new SystemModule(),
                new EmpathyServicesModule(), new EnterpriseInsightModule(), new DoublesModule());
        }

        // Polls until the condition holds (background deliveries), at most five seconds.
        public static bool WaitFor(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(5);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }

    public class AppSettingsDouble : IAppSettings
    {
        public string ClientId { get { return "test-client"; } }
        public string Version { get { return "1.0"; } }
        public T Get<T>(string key) { return default(T); }
        public void Set<T>(string key, T value) { }
        public void Save() { }
        public string Username { get { return ServiceConfiguration.Username; } }
        public string Password { get { return ServiceConfiguration.Password; } }
        public Zennonix.Empathy.Services.SystemClient.EmpathyCapabilities ServerCapabilities { get; set; }
    }

    public class LocalizationDouble : ILocalizationService
    {
        public string GetText(string key) { return key == "CustomMessage" ? "{0}" : key; }
        public string[] CreateNames(string enumType, int count) { return new string[count]; }
    }

    public class ApplicationContextDouble : IApplicationContext
    {
        public Form MainForm { get { return null; } }
        public bool RestartRequested { get; set; }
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

    public class FileDialogDouble : ISaveFileDialog, ILoadFileDialog
    {
        public string FileName { get; set; }
        public DialogResult ShowDialog(string title, string filter, string defaultExtension) { return DialogResult.Cancel; }
    }
}
