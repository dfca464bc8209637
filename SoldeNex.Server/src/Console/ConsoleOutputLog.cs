/*
 * Buffers the text that one console command writes through ILog, so the whole output can be
 * returned as one string. Every level method goes through Out, which filters by Level, puts a
 * level prefix before Warn and higher, and makes sure each message ends in a newline. The format
 * overloads build the string first and then take the same path. Appends and reads share a lock on
 * the builder, so each message is added whole.
 */
using System.Text;
using SoldeNex.Net.Core.Log;

namespace SoldeNex.Net.Console
{
  /// <summary>
  /// Collects the output of one console command as plain text lines; warnings and errors are
  /// marked with their level.
  /// </summary>
  internal class ConsoleOutputLog : ILog
  {
    private readonly StringBuilder text = new StringBuilder();

    public string Text
    {
      get { lock (text) return text.ToString(); }
    }

    public LogLevel Level { get; set; }

    public ConsoleOutputLog()
    {
      // Starting at Debug keeps debug output and every level ranked above it.
      Level = LogLevel.Debug;
    }

    private void Out(LogLevel level, string prefix, string message)
    {
      if (level >= Level)
      {
        lock (text)
        {
          text.Append(prefix).Append(message);
          // A newline is added only when the message lacks one: "ok" becomes "ok\n", "ok\n" stays
          // as it is, and an empty message still gives one blank line.
          if (message.Length == 0 || message[message.Length - 1] != '\n')
          {
            text.Append('\n');
          }
        }
      }
    }

    public void Debug(string message) { Out(LogLevel.Debug, "", message); }
    public void Debug(string format, params object[] args) { Debug(string.Format(format, args)); }
    public void Info(string message) { Out(LogLevel.Info, "", message); }
    public void Info(string format, params object[] args) { Info(string.Format(format, args)); }
    public void Warn(string message) { Out(LogLevel.Warn, "WARN: ", message); }
    public void Warn(string format, params object[] args) { Warn(string.Format(format, args)); }
    public void Error(string message) { Out(LogLevel.Error, "ERROR: ", message); }
    public void Error(string format, params object[] args) { Error(string.Format(format, args)); }
    public void Fatal(string message) { Out(LogLevel.Fatal, "FATAL: ", message); }
    public void Fatal(string format, params object[] args) { Fatal(string.Format(format, args)); }
  }
}
