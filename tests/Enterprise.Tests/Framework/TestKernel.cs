/*
 * Builds Ninject kernels for the tests and supplies the doubles they bind: an application context
 * that records calls, plus a lock service and a logger made from RealProxy instances that
 * intercept interface calls. Create points the program's settings at a fresh temporary file and
 * then loads the message broker, framework and test modules plus any extra ones. OnNextDialog and
 * ChooseFile drive modal Windows Forms dialogs by walking their control trees with All.
 * FakeSystemService and RecordingLoggerFactory keep their results in static collections, so the
 * data persists across kernels and tests until it is removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using Ninject.Core;
using Ninject.Core.Behavior;
using Ninject.Core.Logging;
using Ninject.Extensions.MessageBroker;
using Zennonix.Empathy.Admin;
using Zennonix.Empathy.Admin.Framework;
using Zennonix.Empathy.Services;

namespace Enterprise.Tests.Framework
{
    // The program's settings, texts and file dialogs with a recording application context, lock service and logger.
    public class TestModule : StandardModule
    {
        public override void Load()
        {
            // Singletons, so every consumer in one kernel shares one settings object, one
            // localization service and one recording context.
            Bind<IAppSettings>().To<AppSettings>().Using<SingletonBehavior>();
            Bind<ILocalizationService>().To<LocalizationService>().Using<SingletonBehavior>();
            Bind<IApplicationContext>().To<FakeApplicationContext>().Using<SingletonBehavior>();
            Bind<ISaveFileDialog>().To<SaveFileDialogAdapter>();
            Bind<ILoadFileDialog>().To<LoadFileDialogAdapter>();
            // The same proxy instance is handed out for every request of ISystemService.
            Bind<ISystemService>().ToConstant(new FakeSystemService().Proxy);
            Kernel.Components.Connect<ILoggerFactory>(new RecordingLoggerFactory());
        }
    }

    public static class TestKernel
    {
        private static string settingsFile;

        // Each kernel starts with an empty settings file of its own; the one before is removed.
        public static IKernel Create(params StandardModule[] more)
        {
            if (settingsFile != null) File.Delete(settingsFile);
            // A GUID in the name gives each call its own file.
            AppSettings.FileName = settingsFile = Path.Combine(Path.GetTempPath(), "framework-settings-" + Guid.NewGuid().ToString("N") + ".xml");
            // Extra modules are appended after the standard three.
            return new StandardKernel(new StandardModule[] { new MessageBrokerModule(), new FrameworkModule(), new TestModule() }.Concat(more).ToArray());
        }

        /// <summary>Acts on the next modal dialog from a timer running in its loop.</summary>
        public static void OnNextDialog(Action<Form> act)
        {
            // A Windows Forms timer ticks on the UI thread's message loop, and the modal dialog's
            // own loop keeps it ticking while ShowDialog blocks the caller.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Picks the most recently opened visible modal form; ticks that come before the
                // dialog appears just return and try again 50 ms later.
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null) return;
                // The timer is stopped and disposed before act runs, so the action fires only once
                // even if it takes longer than a tick or opens another dialog.
                timer.Stop();
                timer.Dispose();
                act(form);
            };
            timer.Start();
        }

        /// <summary>Types a file name into the file dialog and confirms it.</summary>
        public static void ChooseFile(Form dialog, string fileName)
        {
            // Takes the second control whose exact type is ComboBox, so subclasses are excluded;
            // this depends on the dialog's control layout.
            All(dialog).OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1).Text = fileName;
            All(dialog).OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
        }

        public static IEnumerable<Control> All(Control root)
        {
            // Pre-order and depth first: each child comes before its own descendants, and the root
            // itself is not included.
            return root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }
    }

    /// <summary>
    /// Records Shutdown, clipboard copies and started processes in public fields; Invoke runs the
    /// action at once on the calling thread, and the other members do nothing or return null.
    /// </summary>
    public class FakeApplicationContext : IApplicationContext
    {
        public bool ShutdownCalled;
        public string Clipboard, Started;
        public Form MainForm { get { return null; } }
        public bool RestartRequested { get; set; }
        public void Invoke(Action action) { action(); }
        public void Shutdown() { ShutdownCalled = true; }
        public Button CreateCommandButton(string text, string information) { return new Button { Text = text }; }
        public void CopyToClipboard(string text) { Clipboard = text; }
        public void StartProcess(string fileName) { Started = fileName; }
        public void UnhandledLoop() { }
        public string PasteFromClipboard() { return null; }
        public void SendKeys(string keys) { }
        public void CloseMainForm() { }
    }

    /// <summary>ISystemService with an in-memory lock table (Lock and Unlock only).</summary>
    public class FakeSystemService : RealProxy
    {
        /// <summary>
        /// Maps each key to the client that holds it and is shared by every instance and test; all
        /// access, including access to LockCalls, locks on this dictionary.
        /// </summary>
        public static readonly Dictionary<string, string> Holders = new Dictionary<string, string>();
        public static readonly List<string> LockCalls = new List<string>();
        public FakeSystemService() : base(typeof(ISystemService)) { }
        public ISystemService Proxy { get { return (ISystemService)GetTransparentProxy(); } }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            // Both intercepted methods take the client first and the key second.
            string client = (string)call.Args[0], key = (string)call.Args[1], holder;
            lock (Holders)
            {
                Holders.TryGetValue(key, out holder);
                // Unlock returns true only for the holder; the && short-circuits, so a call from a
                // different client leaves the entry in place.
                if (call.MethodName == "Unlock")
                    return new ReturnMessage(holder == client && Holders.Remove(key), null, 0, null, call);
                // Any other method is handled as Lock: the call is counted, a free key goes to the
                // caller, and the result is null for the holder or the holder's name otherwise.
                // For example, "client-1" asking for a key held by "client-2" gets "client-2".
                LockCalls.Add(key);
                if (holder == null) Holders[key] = holder = client;
                return new ReturnMessage(holder == client ? null : holder, null, 0, null, call);
            }
        }
    }

    public class RecordingLoggerFactory : ILoggerFactory
    {
        public static readonly List<string> Errors = new List<string>();
        /// <summary>
        /// Each call returns a new proxy, and all of them write to the same static Errors list.
        /// </summary>
        public ILogger GetLogger(Type type) { return (ILogger)new Recorder().GetTransparentProxy(); }

        private class Recorder : RealProxy
        {
            public Recorder() : base(typeof(ILogger)) { }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                if (call.MethodName == "Error")
                    lock (Errors) Errors.Add(string.Join(" ", call.Args.SelectMany(a => a as object[] ?? new[] { a })));
                // Properties whose names start with Is answer true, so every level check reports
                // enabled; all other calls return null.
                return new ReturnMessage(call.MethodName.StartsWith("get_Is") ? (object)true : null, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
