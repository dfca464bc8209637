using System;
using System.Diagnostics;
using System.Reflection;

#pragma warning disable 1591

namespace SoldeNex.Net.Core.Log
{
	/// <summary>
	/// An implementation of ILog which can send log entries to the application's event log.
	/// </summary>
	public class ServiceEventLog : ILog
	{
		private EventLog eventLog;

		/// <summary>
		/// Gets or sets the event log.
		/// </summary>
		public EventLog EventLog {
			get { return eventLog; }
			set {
				// A null event log is rejected here and in the constructor, so eventLog is never
				// null.
				if (value == null) {
					throw new ArgumentNullException("value");
				}
				eventLog = value;
			}
		}
		
		private LogLevel level = LogLevel.Info;

		/// <summary>
		/// Creates a new instance of ServiceEventLog.
		/// </summary>
		/// <param name="eventLog"></param>
		public ServiceEventLog(EventLog eventLog)
		{
			if (eventLog == null) {
				throw new ArgumentNullException("eventLog");
			}
			this.eventLog = eventLog;
		}

		/// <summary>
		/// Frames 0 and 1 are this helper and the level method. Further ILog implementers are
		/// skipped. The result is "Namespace.Type.Method".
		/// </summary>
		private static string GetCallingMethod()
		{
			StackTrace stackTrace = new StackTrace();
			MethodBase caller = null;
			int frameIdx = 2;
			while (stackTrace.FrameCount > frameIdx && typeof(ILog).IsAssignableFrom((caller = stackTrace.GetFrame(frameIdx).GetMethod()).ReflectedType)) {
				frameIdx++;
			}

			return string.Format("{0}.{1}", caller.ReflectedType.FullName, caller.Name);
		}

		/// <summary>
		/// Gets or sets the minimum level that must be satisfied for logging messages to be recorded by this instance.
		/// </summary>
		public LogLevel Level {
			get { return level; }
			set { level = value; }
		}

		/// <summary>
		/// Formats and writes a debug log message.
		/// </summary>
		/// <param name="message">The message to write to the log.</param>
		public void Debug(string message)
		{
			if (level == LogLevel.Debug) {
				// The message is preceded by the calling method and a blank line. Debug and Info
				// map to Information, Warn maps to Warning, and both Error and Fatal map to Error.
				eventLog.WriteEntry(string.Format("{0}\r\n\r\n{1}", GetCallingMethod(), message), EventLogEntryType.Information);
			}
		}

		/// <summary>
		/// Formats and writes a debug log message.
		/// </summary>
		/// <param name="format">A composite format string.</param>
		/// <param name="args">An array object that contains 0 or more objects to format.</param>
		public void Debug(string format, params object[] args)
		{
			if (level == LogLevel.Debug) {
				eventLog.WriteEntry(string.Format("{0}\r\n\r\n{1}", GetCallingMethod(), string.Format(format, args)), EventLogEntryType.Information);
			}
		}

		/// <summary>
		/// Formats and writes a log message at the info log level.
		/// </summary>
		/// <param name="message">The message to write to the log.</param>
		public void Info(string message)
		{
			if (level != LogLevel.None && level <= LogLevel.Info) {
				eventLog.WriteEntry(string.Format("{0}\r\n\r\n{1}", GetCallingMethod(), message), EventLogEntryType.Information);
			}
		}

		/// <summary>
		/// Formats and writes a log message at the info log level.
		/// </summary>
		/// <param name="format">A composite format string.</param>
		/// <param name="args">An array object that contains 0 or more objects to format.</param>
		public void Info(string format, params object[] args)
		{
			if (level != LogLevel.None && level <= LogLevel.Info) {
				eventLog.WriteEntry(string.Format("{0}\r\n\r\n{1}", GetCallingMethod(), string.Format(format, args)), EventLogEntryType.Information);
			}
		}

		/// <summary>
		/// Formats and writes a log message at the warn log level.
		/// </summary>
		/// <param name="message">The message to write to the log.</param>
		public void Warn(string message)
		{
			if (level != LogLevel.None && level <= LogLevel.Warn) {
				eventLog.WriteEntry(string.Format("{0}\r\n\r\n{1}", GetCallingMethod(), message), EventLogEntryType.Warning);
			}
		}

		/// <summary>
		/// Formats and writes a log message at the warn log level.
		/// </summary>
		/// <param name="format">A composite format string.</param>
		/// <param name="args">An array object that contains 0 or more objects to format.</param>
		public void Warn(string format, params object[] args)
		{
			if (level != LogLevel.None && level <= LogLevel.Warn) {
				eventLog.WriteEntry(string.Format("{0}\r\n\r\n{1}", GetCallingMethod(), string.Format(format, args)), EventLogEntryType.Warning);
			}
		}

		/// <summary>
		/// Formats and writes a log message at the error log level.
		/// </summary>
		/// <param name="message">The message to write to the log.</param>
		public void Error(string message)
		{
			if (level != LogLevel.None && level <= LogLevel.Error) {
				eventLog.WriteEntry(string.Format("{0}\r\n\r\n{1}", GetCallingMethod(), message), EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// Formats and writes a log message at the error log level.
		/// </summary>
		/// <param name="format">A composite format string.</param>
		/// <param name="args">An array object that contains 0 or more objects to format.</param>
		public void Error(string format, params object[] args)
		{
			if (level != LogLevel.None && level <= LogLevel.Error) {
				eventLog.WriteEntry(string.Format("{0}\r\n\r\n{1}", GetCallingMethod(), string.Format(format, args)), EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// Formats and writes a log message at the fatal log level.
		/// </summary>
		/// <param name="message">The message to write to the log.</param>
		public void Fatal(string message)
		{
			if (level != LogLevel.None && level <= LogLevel.Fatal) {
				eventLog.WriteEntry(string.Format("{0}\r\n\r\n{1}", GetCallingMethod(), message), EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// Formats and writes a log message at the fatal log level.
		/// </summary>
		/// <param name="format">A composite format string.</param>
		/// <param name="args">An array object that contains 0 or more objects to format.</param>
		public void Fatal(string format, params object[] args)
		{
			if (level != LogLevel.None && level <= LogLevel.Fatal) {
				eventLog.WriteEntry(string.Format("{0}\r\n\r\n{1}", GetCallingMethod(), string.Format(format, args)), EventLogEntryType.Error);
			}
		}
	}
}
