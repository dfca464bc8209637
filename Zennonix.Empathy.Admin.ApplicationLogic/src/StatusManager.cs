/*
 * Drives a status-bar text label and progress bar from any thread by posting every UI change to
 * the synchronization context captured when the manager was created. Attach must supply the
 * controls before any posted update runs. Text is localized and shortened to a few lines. Progress
 * either counts from 0 to 100 or runs as a marquee. Posted updates are dropped once the progress
 * bar has been disposed.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Zennonix.Empathy.Admin.Framework;
using SynchronizationContext = System.Threading.SynchronizationContext;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    public class StatusManager : IStatusManager
    {
        private readonly ILocalizationService localizationService;

        private StatusControlConfiguration configuration;

        private bool inProgress;

        private ToolStripItem TextLabel => configuration.TextLabel;

        private ToolStripProgressBar ProgressBar => configuration.ProgressBar;

        /// <summary>
        /// Captured on the constructing thread, so the manager has to be created on the UI thread
        /// for posted callbacks to run there.
        /// </summary>
        private readonly SynchronizationContext syncContext = SynchronizationContext.Current;

        public StatusManager(ILocalizationService localizationService)
        {
            this.localizationService = localizationService;
        }

        public void Attach(StatusControlConfiguration statusControlConfiguration)
        {
            configuration = statusControlConfiguration;
        }

        public void Show(string localizationKey, params object[] args)
        {
            var text = string.Format(
                CultureInfo.CurrentUICulture,
                localizationService.GetText(localizationKey),
                args);

            if (!string.IsNullOrEmpty(text))
            {
                var lineCount = 0;
                var position = 0;
                // The search starts at position + 1, so a newline at index 0 is not counted. For
                // "a\nb\nc\nd" the newlines are at 1, 3 and 5; at the third the text becomes
                // "a\nb\nc\n...".
                while ((position = text.IndexOf("\n", position + 1, StringComparison.Ordinal)) >= 0)
                {
                    lineCount++;
                    if (lineCount == 3)
                    {
                        text = text.Substring(0, position + 1) + "...";
                        break;
                    }
                }
            }

            Post(ShowAsync, text);
        }

        private void ShowAsync(string text)
        {
            TextLabel.Text = text;
        }

        public void Progress(int percent)
        {
            // Out-of-range values are clamped, for example -5 becomes 0 and 150 becomes 100.
            if (percent < 0)
            {
                percent = 0;
            }

            if (percent > 100)
            {
                percent = 100;
            }

            inProgress = true;
            Post(ProgressAsync, percent);
        }

        private void ProgressAsync(int percent)
        {
            // inProgress is read when the callback runs, so a progress update that runs after
            // StopProgress has cleared the flag is dropped.
            if (inProgress)
            {
                ProgressBar.Style = ProgressBarStyle.Blocks;
                ProgressBar.Value = percent;

                ProgressBar.Visible = true;
            }
        }

        public void StartProgress()
        {
            inProgress = true;
            Post(StartProgressAsync);
        }

        private void StartProgressAsync()
        {
            // Marquee style ignores Value and shows an undetermined duration.
            ProgressBar.Style = ProgressBarStyle.Marquee;
            ProgressBar.Visible = true;
        }

        public void StopProgress()
        {
            inProgress = false;
            Post(StopProgressAsync);
        }

        private void StopProgressAsync()
        {
            ProgressBar.Visible = false;
            // Resetting style and value here lets the next Progress call start from an empty block
            // bar.
            ProgressBar.Style = ProgressBarStyle.Blocks;
            ProgressBar.Value = 0;
        }

        private void Post(Action callback)
        {
            syncContext.Post(
                state =>
                {
                    // Callbacks can run after the form closes; a disposed progress bar is taken as
                    // the sign that the controls are gone.
                    if (!ProgressBar.IsDisposed)
                    {
                        callback();
                    }
                },
                null);
        }

        private void Post<T>(Action<T> callback, T value)
        {
            // The value is captured in the closure, so each posted update keeps the value it was
            // posted with.
            Post(() => callback(value));
        }
    }
}
