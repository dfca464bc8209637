/*
 * Shows a crash dialog for unhandled exceptions and, on request, prepares an error report. Both
 * event handlers end in ShowCrashMessageBox, whose buttons close the application, let it continue,
 * or call SendErrorReport. SendErrorReport puts the full report on the clipboard and opens a
 * mailto link whose body holds only a localized text. Dependencies arrive by property injection,
 * while Context is set by hand and must be assigned before an exception is handled.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Threading;
    using System.Web;
    using System.Windows.Forms;
    using Ninject.Core;
    using SoldeNex.Net.Core;
    using SoldeNex.Net.Core.Log;

    public class CrashManager
    {
        [Inject]
        public IMessageBoxFactory MessageBoxFactory { get; set; }

        [Inject]
        public ILocalizationService LocalizationService { get; set; }

        [Inject]
        public IAppSettings AppSettings { get; set; }

        [Inject]
        public CrashInformation CrashInformation { get; set; }

        [Inject]
        public StringLog ClientLog { get; set; }

        [Inject]
        public IExceptionHandler ExceptionHandler { get; set; }

        [Inject]
        public Ninject.Core.IKernel Kernel { get; set; }

        public IApplicationContext Context { get; set; }

        public void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            this.ShowCrashMessageBox(e.Exception);
        }

        public void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The dialog is shown through Context.Invoke, and UnhandledLoop is called once Invoke
            // returns.
            Context.Invoke(() => this.ShowCrashMessageBox(e.ExceptionObject as Exception));
            Context.UnhandledLoop();
        }

        private void ShowCrashMessageBox(Exception exc)
        {
            // A null exception, as when ExceptionObject isn't an Exception, shows an empty
            // message.
            var exceptionMessage = exc == null ? "" : exc.Message;
            var messageBox = this.MessageBoxFactory.Create(
                MessageBoxIcon.Error, MessageBoxButtons.OK, "CrashMessage",
                exceptionMessage).HideButtons();

            var builder = Kernel.Get<MessageBoxContentBuilder>();
            builder.Assign(messageBox);
            // This button doesn't close the dialog: it lowers TopMost and sends the report, and
            // the user still has to pick close or continue.
            builder.AddCommandButton("CrashReport", () =>
                {
                    messageBox.TopMost = false;
                    this.SendErrorReport(exc);
                });

            builder.AddCommandButton("CrashClose", () => messageBox.DialogResult = DialogResult.OK);
            builder.AddCommandButton("CrashContinue", () => messageBox.DialogResult = DialogResult.Cancel);

            var result = messageBox.ShowDialog();
            // Only CrashClose sets OK and shuts down; CrashContinue returns Cancel and the
            // application keeps running.
            if (result == DialogResult.OK)
            {
                this.Context.Shutdown();
            }
        }

        private void SendErrorReport(Exception exc)
        {
            var subject = string.Format(CultureInfo.InvariantCulture, "Error Report: Empathy Administrator {0}", AppSettings.Version);
            
            var baseBody = this.LocalizationService.GetText("CrashReportBody");
            var sb = new StringBuilder();

            // The exception is set before ToString so the information section describes it.
            this.CrashInformation.Exception = exc;
            sb.AppendLine("=== Information ===");
            sb.AppendLine();
            sb.AppendLine(this.CrashInformation.ToString());
            sb.AppendLine();
            sb.AppendLine("=== Performance Report ===");
            sb.AppendLine();
            // The writer appends straight into the same builder, so the performance output lands
            // between the two sections.
            using (var writer = new StringWriter(sb, CultureInfo.InvariantCulture))
            {
                Performance.LogAll(writer);
            }

            sb.AppendLine();
            sb.AppendLine("=== Client Log ===");
            sb.AppendLine();
            sb.AppendLine(ClientLog.Text);
            sb.AppendLine();

            // The full report goes only to the clipboard; the mail body carries just the localized
            // CrashReportBody text.
            Context.CopyToClipboard(sb.ToString());

            var mailUrl = string.Format(
                CultureInfo.InvariantCulture,
                "mailto:support@vendor.example?subject={0}&body={1}",
                UrlEncode(subject),
                UrlEncode(baseBody));

            Context.StartProcess(mailUrl);
        }

        private static string UrlEncode(string text)
        {
            // HttpUtility.UrlEncode encodes spaces as '+', and this turns them back into spaces,
            // so "Error Report" stays "Error Report" instead of "Error+Report". Literal '+' signs
            // are already escaped as %2B. Null input yields null.
            return HttpUtility.UrlEncode(text)?.Replace('+', ' ');
        }
    }
}
