#pragma warning disable 1591

using System.Diagnostics;
using System.Reflection;
using SoldeNex.Net.Core.Packets;

namespace SoldeNex.Net.Core.Log
{
	/// <summary>
	/// An implementation of ILog which can send log entries over a ClientSocket object.
	/// </summary>
	public class ServerLog : ILog
	{
		private ClientSocket client;

		/// <summary>
		/// Gets or sets the client object used for sending log entries over the network.
		/// </summary>
		public ClientSocket Client {
			get { return client; }
			set { client = value; }
		}
		
		private LogLevel level = LogLevel.Info;

		/// <summary>
		/// Creates a new instance of ServerLog.
		/// </summary>
		/// <param name="client"></param>
		public ServerLog(ClientSocket client)
		{
			this.client = client;
		}

		private void Send(string type, string message)
		{
			// With no client or a dead client, entries are dropped without an error.
			if (client == null || !client.IsAlive) {
				return;
			}

			StackTrace stackTrace = new StackTrace();
			MethodBase caller = null;
			// Frames at index 2 and beyond are walked past any type that implements ILog, so the
			// reported method is the first caller outside the logging code.
			int frameIdx = 2;
			while (stackTrace.FrameCount > frameIdx && typeof(ILog).IsAssignableFrom((caller = stackTrace.GetFrame(frameIdx).GetMethod()).ReflectedType)) {
				frameIdx++;
			}

			// caller is null when the stack has two frames or fewer, and this line then throws.
			string method = string.Format("{0}.{1}", caller.ReflectedType.FullName, caller.Name);

			// Send failures are swallowed so that logging never breaks the caller.
			try {
				client.Send(new LogMessage(type, method, message));
			}
			catch {
				// failures to send a log entry are ignored.
			}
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
				Send("DEBUG", message);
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
				Send("DEBUG", string.Format(format, args));
			}
		}

		/// <summary>
		/// Formats and writes a log message at the info log level.
		/// </summary>
		/// <param name="message">The message to write to the log.</param>
		public void Info(string message)
		{
			if (level != LogLevel.None && level <= LogLevel.Info) {
				Send("INFO", message);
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
				Send("INFO", string.Format(format, args));
			}
		}

		/// <summary>
		/// Formats and writes a log message at the warn log level.
		/// </summary>
		/// <param name="message">The message to write to the log.</param>
		public void Warn(string message)
		{
			if (level != LogLevel.None && level <= LogLevel.Warn) {
				Send("WARN", message);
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
				Send("WARN", string.Format(format, args));
			}
		}

		/// <summary>
		/// Formats and writes a log message at the error log level.
		/// </summary>
		/// <param name="message">The message to write to the log.</param>
		public void Error(string message)
		{
			if (level != LogLevel.None && level <= LogLevel.Error) {
				Send("ERROR", message);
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
				Send("ERROR", string.Format(format, args));
			}
		}

		/// <summary>
		/// Formats and writes a log message at the fatal log level.
		/// </summary>
		/// <param name="message">The message to write to the log.</param>
		public void Fatal(string message)
		{
			if (level != LogLevel.None && level <= LogLevel.Fatal) {
				Send("FATAL", message);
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
				Send("FATAL", string.Format(format, args));
			}
		}
	}
}
