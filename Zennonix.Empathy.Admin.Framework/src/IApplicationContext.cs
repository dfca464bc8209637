/*
 * Abstracts the main form and shell operations so that callers such as CrashManager and
 * MessageBoxContentBuilder reach them through one interface. These cover running actions on the
 * UI, shutdown, clipboard, keystrokes, command buttons and starting processes.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System;
    using System.Security.Permissions;
    using System.Windows.Forms;

    public interface IApplicationContext
    {
        Form MainForm { get; }

        bool RestartRequested { get; set; }

        void Invoke(Action action);

        void Shutdown();

        void UnhandledLoop();

        Button CreateCommandButton(string text, string information);

        void CopyToClipboard(string text);

        string PasteFromClipboard();

        void SendKeys(string keys);

        void CloseMainForm();

        [SecurityPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        void StartProcess(string fileName);
    }
}
