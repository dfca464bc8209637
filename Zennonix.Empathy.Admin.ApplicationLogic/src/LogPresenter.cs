/*
 * Shows an in-memory StringLog in a view and filters its entries by level and by text. Injecting
 * the log subscribes to TextChanged, so each new line is parsed and appended to the view if it
 * passes the filter. Text re-reads the log from logStartLine for full redraws. Each toggle or
 * filter change triggers View.Redraw, and Clear hides older lines by moving logStartLine rather
 * than deleting anything.
 */
using System;
using System.Collections.Generic;
using Ninject.Core;
using SoldeNex.Net.Core.Log;
using Ninject.Framework.WinForms;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    public class LogPresenter : PresenterBase<ILogView>, ILogPresenter
    {
        #region Fields

        private StringLog log;
        /// <summary>
        /// This is the first log line that Text yields, and it is moved forward by Clear.
        /// </summary>
        private int logStartLine;
        private string displayFilter;

        #endregion

        #region Properties

        /// <summary>
        /// The log must be set before MaxLines, Text or Clear are used, since those read the log
        /// field. Setting it also subscribes OnLogTextChanged to the new log.
        /// </summary>
        [Inject]
        public StringLog Log
        {
            set
            {
                log = value;
                log.TextChanged += OnLogTextChanged;
            }
        }

        public int MaxLines
        {
            get
            {
                return log.MaxLines;
            }
        }

        /// <summary>
        /// Enumeration is lazy, so each pass re-parses every line from logStartLine and skips
        /// entries that IsMessageVisible rejects.
        /// </summary>
        public IEnumerable<LogEntry> Text
        {
            get
            {
                foreach(string entry in log.GetLogLines(logStartLine))
                {
                    var logEntry = new LogEntry(entry);

                    if(!IsMessageVisible(logEntry))
                    {
                        continue;
                    }

                    yield return logEntry;
                }
            }
        }

        /// <summary>
        /// Every setter below redraws the whole view, so a change applies to entries already shown
        /// as well as to new ones.
        /// </summary>
        public bool ShowErrors
        {
            get { return showErrors; }
            set
            {
                showErrors = value;
                View.Redraw();
            }
        }

        public bool ShowWarnings
        {
            get { return showWarnings; }
            set
            {
                showWarnings = value;
                View.Redraw();
            }
        }

        public bool ShowMessages
        {
            get { return showMessages; }
            set
            {
                showMessages = value;
                View.Redraw();
            }
        }

        public string DisplayFilter
        {
            get { return displayFilter; }
            set
            {
                displayFilter = value;
                View.Redraw();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// After Clear, Text yields only lines from the log's current line onward, while the log
        /// itself keeps the older lines.
        /// </summary>
        public void Clear()
        {
            logStartLine = log.CurrentLine;
            View.Redraw();
        }

        /// <summary>
        /// Live entries skip the logStartLine check and are appended one at a time instead of
        /// triggering a redraw.
        /// </summary>
        private void OnLogTextChanged(object sender, TextEventArgs e)
        {
            var entry = new LogEntry(e.Text);

            if(IsMessageVisible(entry))
            {
                View.Append(entry);
            }
        }

        /// <summary>
        /// Debug and Info lines count as messages, Error and Fatal as errors; a null filter matches
        /// everything, while an empty filter also matches every message through IndexOf.
        /// </summary>
        private bool IsMessageVisible(LogEntry entry)
        {
            // An entry whose level is none of the five listed is hidden whatever the toggles are
            // set to.
            return (((entry.LogType == LogLevel.Debug || entry.LogType == LogLevel.Info) && showMessages) ||
                    (entry.LogType == LogLevel.Warn && showWarnings) ||
                    ((entry.LogType == LogLevel.Error || entry.LogType == LogLevel.Fatal) && showErrors)) &&
                   (displayFilter == null ||
                    entry.Message.IndexOf(displayFilter, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// All three toggles start true, so every level is shown until the user turns one off.
        /// </summary>
        private bool showErrors = true;
        private bool showWarnings = true;
        private bool showMessages = true;

        #endregion
    }
}
