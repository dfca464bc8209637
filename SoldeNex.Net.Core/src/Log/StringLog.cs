using System;
using System.Collections.Generic;
using System.Text;

#pragma warning disable 1591
#pragma warning disable 419

namespace SoldeNex.Net.Core.Log
{
	/// <summary>
	/// A method of storing log entries as a string in memory.
	/// </summary>
	public class StringLog : ILog
	{
		/// <summary>
		/// A shared empty array is returned for empty ranges, so callers must not modify it.
		/// </summary>
		private static readonly string[] EmptyStringArray = new string[0];

		private TextEventHandler textChangedHandler;
		
		/// <summary>
		/// Occurs when this object records a log entry, passing the recorded data.
		/// </summary>
		public event TextEventHandler TextChanged
		{
			add {
				textChangedHandler += value;
			}
			remove {
				textChangedHandler -= value;
			}
		}

		private readonly int maxLines;
		/// <summary>
		/// currentLine counts every entry ever recorded and is never decreased. The lines held in
		/// the list are the last lines.Count of them.
		/// </summary>
		private int currentLine;
		private int limitSize;

		private readonly List<string> lines;

		/// <summary>
		/// Gets the maximum number of lines which are kept in memory.
		/// </summary>
		public int MaxLines {
			get { return maxLines; }
		}

		/// <summary>
		/// Gets or sets the size limit to which this object will keep. If set to zero, there is no limit.
		/// </summary>
		public int LimitSize {
			get { return limitSize; }
			set {
				if (value < 0) {
					throw new ArgumentException("LimitSize must be positive or zero");
				}
				limitSize = value;
			}
		}

		/// <summary>
		/// Gets the length of this object's logged data.
		/// </summary>
		public int Length {
			// Each line is counted with its trailing newline. Two lines of lengths 10 and 5 give
			// 10+5+2*2 = 19 on Windows.
			get {
				int result = 0;
				int newLineLength = Environment.NewLine.Length;

				lock (this) {
					foreach (string s  in lines) {
						result += s.Length;
						result += newLineLength;
					}
				}

				return result;
			}
		}

		/// <summary>
		/// Gets the entire logged text.
		/// </summary>
		public string Text {
			get {
				StringBuilder sb;

				lock (this) {
					// Length takes the same lock again. The lock is re-entrant on the same thread,
					// so this does not deadlock.
					sb = new StringBuilder(Length);
					foreach (string s in lines) {
						sb.Append(s);
						sb.Append(Environment.NewLine);
					}
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// Gets the current line index. Whenever a log entry is recorded, this value is incremented by 1.
		/// </summary>
		public int CurrentLine {
			get { return currentLine; }
		}

		/// <summary>
		/// Creates a new instance of StringLog.
		/// </summary>
		public StringLog() : this(100)
		{
		}

		/// <summary>
		/// Creates a new instance of StringLog.
		/// </summary>
		/// <param name="maxLines">The maximum numbers of lines to keep stored in memory. Value must be at least 1.</param>
		public StringLog(int maxLines) : this(maxLines, 0)
		{
		}

		/// <summary>
		/// Creates a new instance of StringLog.
		/// </summary>
		/// <param name="maxLines">The maximum numbers of lines to keep stored in memory. Value must be at least 1.</param>
		/// <param name="limitSize">The target maximum length of memory to store. 0 means unlimited.</param>
		public StringLog(int maxLines, int limitSize)
		{
			if (maxLines < 1) {
				throw new ArgumentException("maxLines must be at least 1", "maxLines");
			}

			this.maxLines = maxLines;
			// Assigning through the property applies the negative check.
			LimitSize = limitSize;

			// if maxLines is set to int.Max, the default list setting of 16 elements is used
			lines = new List<string>(maxLines == int.MaxValue ? 16 : maxLines);
		}

		/// <summary>
		/// Returns all log lines still kept in memory from a specified start point onward.
		/// </summary>
		/// <param name="lineFrom">The line to start with.</param>
		/// <returns>An array containing all log lines from the line specified, or an empty array if the value specified is greater than .CurrentLine.</returns>
		public string[] GetLogLines(int lineFrom)
		{
			return GetLogLines(lineFrom, currentLine);
		}

		/// <summary>
		/// Returns a specific range of logged text lines. If the value specified for lineTo is greater than .CurrentLine, all lines are returned
		/// from lineFrom.
		/// </summary>
		/// <param name="lineFrom">The line to start with.</param>
		/// <param name="lineTo">The last line to return, 1 less than the value specified (ie lineTo = 100 will not return the 101st log entry).
		/// (The line number is the line that would have been next, provided it exists.)</param>
		/// <returns>An array containing all log lines from the line specified, or an empty array if the value specified is greater than .CurrentLine.</returns>
		public string[] GetLogLines(int lineFrom, int lineTo)
		{
			lock (this) {
				if (lineFrom > currentLine) {
					return EmptyStringArray;
				}
				// Requests older than the retained lines are clamped to the oldest line still
				// held. For example, with currentLine 150 and 100 lines held, lineFrom 20 becomes
				// 50.
				if (lineFrom < currentLine - lines.Count) {
					lineFrom = currentLine - lines.Count;
				}
				if (lineTo < lineFrom) {
					return EmptyStringArray;
				}
				if (lineTo > currentLine) {
					lineTo = currentLine;
				}

				string[] result = new string[lineTo - lineFrom];

				// j maps the absolute line number to a list index. With the example above, line 50
				// is at index 0.
				for (int i = 0, j = lineFrom - (currentLine - lines.Count); i < result.Length; ++i, ++j) {
					result[i] = lines[j];
				}

				return result;
			}
		}

		/// <summary>
		/// Raises the TextChanged event. The default implementation calls the event.
		/// </summary>
		/// <param name="text"></param>
		protected virtual void OnTextChanged(string text)
		{
			if (textChangedHandler != null) {
				textChangedHandler(this, new TextEventArgs(text));
			}
		}
		
		private void Out(string type, string message)
		{
			string text = LogFormatter.Format(type, message);
			lock (this) {
				// At most maxLines entries are kept, and the oldest is evicted first.
				if (this.lines.Count >= maxLines) {
					this.lines.RemoveAt(0);
				}
				this.lines.Add(text);
				++currentLine;
				if (limitSize > 0) {
					// Old lines are trimmed until the total Length fits. Because Length is
					// recomputed on every pass, the cost is quadratic in the line count. A
					// single line longer than the limit is kept, cut to fit.
					while (Length > limitSize && this.lines.Count > 1) {
						this.lines.RemoveAt(0);
					}
					if (Length > limitSize) {
						text = text.Substring(0, Math.Max(0, limitSize - Environment.NewLine.Length));
						this.lines[0] = text;
					}
				}
				// The handler is raised while the lock is held. A handler that blocks on another
				// thread which is logging would deadlock.
				OnTextChanged(text);
			}
		}

		private LogLevel level = LogLevel.Info;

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
				Out("DEBUG", message);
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
				Out("DEBUG", string.Format(format, args));
			}
		}

		/// <summary>
		/// Formats and writes a log message at the info log level.
		/// </summary>
		/// <param name="message">The message to write to the log.</param>
		public void Info(string message)
		{
			if (level != LogLevel.None && level <= LogLevel.Info) {
				Out("INFO", message);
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
				Out("INFO", string.Format(format, args));
			}
		}

		/// <summary>
		/// Formats and writes a log message at the warn log level.
		/// </summary>
		/// <param name="message">The message to write to the log.</param>
		public void Warn(string message)
		{
			if (level != LogLevel.None && level <= LogLevel.Warn) {
				Out("WARN", message);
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
				Out("WARN", string.Format(format, args));
			}
		}

		/// <summary>
		/// Formats and writes a log message at the error log level.
		/// </summary>
		/// <param name="message">The message to write to the log.</param>
		public void Error(string message)
		{
			if (level != LogLevel.None && level <= LogLevel.Error) {
				Out("ERROR", message);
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
				Out("ERROR", string.Format(format, args));
			}
		}

		/// <summary>
		/// Formats and writes a log message at the fatal log level.
		/// </summary>
		/// <param name="message">The message to write to the log.</param>
		public void Fatal(string message)
		{
			if (level != LogLevel.None && level <= LogLevel.Fatal) {
				Out("FATAL", message);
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
				Out("FATAL", string.Format(format, args));
			}
		}
	}

	/// <summary>
	/// Represents a text change event argument for StringLog objects.
	/// </summary>
	public class TextEventArgs : EventArgs
	{
		private string text;

		/// <summary>
		/// Gets the text passed by the event.
		/// </summary>
		public string Text {
			get { return text; }
		}

		/// <summary>
		/// Creates a new instance of TextEventArgs.
		/// </summary>
		/// <param name="text"></param>
		public TextEventArgs(string text)
		{
			this.text = text;
		}
	}
}
