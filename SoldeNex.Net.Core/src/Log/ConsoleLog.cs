/*
 * Writes log messages to a TextWriter, optionally coloring console output. Each level method first
 * filters on Level, and only then builds the message and passes it to Out. Out formats the text
 * through LogFormatter and writes it under a lock on this instance. WriteLine sets the foreground
 * color, writes the line and resets the color to Gray. Colors are kept only while the writer is
 * System.Console.Out: the Console setter drops them when another writer is assigned, and the
 * UseColors setter refuses to enable them otherwise.
 */
using System;
using System.IO;
using SoldeNex.Net.Core;


namespace SoldeNex.Net.Core.Log {
    /// <summary>
    /// Write log to a TextWriter (default Console Console.Out)
    /// </summary>
    public class ConsoleLog : ILog {
        private LogLevel level = LogLevel.Info;
        private TextWriter console;
        private bool logShortMethodName;
        private bool useColors;
        /// <summary>
        /// Applied as the console background whenever UseColors is switched on.
        /// </summary>
        private ConsoleColor backColor;

        private ConsoleColor colorDebug = ConsoleColor.DarkGray;
        private ConsoleColor colorInfo = ConsoleColor.Gray;
        private ConsoleColor colorWarn = ConsoleColor.Yellow;
        private ConsoleColor colorError = ConsoleColor.Red;
        private ConsoleColor colorFatal = ConsoleColor.Red;

        public TextWriter Console {
            get { return console; }
            set {
                // Null falls back to Console.Out; assigning any other writer while colors are on
                // turns colors off, so color changes are not made while output goes elsewhere.
                console = (value == null) ? System.Console.Out : value;
                if (useColors) {
					if (console != System.Console.Out) {
						useColors = false;
					}
                }
            }
        }
        public bool LogShortMethodName {
            get { return logShortMethodName; }
            set { logShortMethodName = value; }
        }
        public bool UseColors {
            get { return useColors; }
            set {
				if (value) {
					// Reference comparison, so a different writer is rejected even if it also
					// writes to standard output.
					if (console != System.Console.Out) {
						throw new ArgumentException("ConsoleLog.Console must be set to default (null or Console.Out) before ConsoleLog.UseColors can be enabled");
					}
				}

				useColors = value;
				// Changes the process-wide console background; turning colors off does not restore
				// the previous background.
				if (useColors) System.Console.BackgroundColor = backColor;
            }
        }
        public ConsoleColor ColorDebug {
            get { return colorDebug; }
            set { colorDebug = value; }
        }
        public ConsoleColor ColorInfo {
            get { return colorInfo; }
            set { colorInfo = value; }
        }
        public ConsoleColor ColorWarn {
            get { return colorWarn; }
            set { colorWarn = value; }
        }
        public ConsoleColor ColorError {
            get { return colorError; }
            set { colorError = value; }
        }
        public ConsoleColor ColorFatal {
            get { return colorFatal; }
            set { colorFatal = value; }
        }

        public ConsoleLog() {
            console = System.Console.Out;
        }
        public ConsoleLog(TextWriter console) {
            // Uses the property so a null argument maps to Console.Out.
            Console = console;
        }

        private void Out(ConsoleColor color, string type, string message) {
            string fullMsg = LogFormatter.Format(type, message, LogShortMethodName);
			// The lock keeps one message's color change, write and reset together across threads;
			// formatting happens before the lock is taken.
			lock (this) {
				WriteLine(color, fullMsg);
			}
		}

        protected void WriteLine(ConsoleColor color, string fullMessage) {
            if (useColors) System.Console.ForegroundColor = color;
            console.WriteLine(fullMessage);
            // Resets to Gray rather than to whatever color was set before.
            if (useColors) System.Console.ForegroundColor = ConsoleColor.Gray;
        }

        #region ILog Members

        public LogLevel Level {
            get { return level; }
            set { level = value; }
        }

        public virtual void Debug(string message) {
            // Debug output needs Level to equal Debug exactly, not merely compare below it.
            if (level == LogLevel.Debug) Out(colorDebug, "DEBUG", message);
        }

        public virtual void Debug(string format, params object[] args) {
            if (level == LogLevel.Debug) Out(colorDebug, "DEBUG", string.Format(format, args));
        }

        public virtual void Info(string message) {
            // None suppresses everything; otherwise the message passes when Level's enum value is
            // not above Info's.
            if (level != LogLevel.None && level <= LogLevel.Info) Out(colorInfo, "INFO", message);
        }

        public virtual void Info(string format, params object[] args) {
            // The format string is expanded only when the level check passes, so disabled calls
            // skip string.Format.
            if (level != LogLevel.None && level <= LogLevel.Info) Out(colorInfo, "INFO", string.Format(format, args));
        }

        public virtual void Warn(string message) {
            if (level != LogLevel.None && level <= LogLevel.Warn) Out(colorWarn, "WARN", message);
        }

        public virtual void Warn(string format, params object[] args) {
            if (level != LogLevel.None && level <= LogLevel.Warn) Out(colorWarn, "WARN", string.Format(format, args));
        }

        public virtual void Error(string message) {
            if (level != LogLevel.None && level <= LogLevel.Error) Out(colorError, "ERROR", message);
        }

        public virtual void Error(string format, params object[] args) {
            if (level != LogLevel.None && level <= LogLevel.Error) Out(colorError, "ERROR", string.Format(format, args));
        }

        public virtual void Fatal(string message) {
            if (level != LogLevel.None && level <= LogLevel.Fatal) Out(colorFatal, "FATAL", message);
        }

        public virtual void Fatal(string format, params object[] args) {
            if (level != LogLevel.None && level <= LogLevel.Fatal) Out(colorFatal, "FATAL", string.Format(format, args));
        }

		#endregion
    }
}
