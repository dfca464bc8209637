/*
 * Parses one tab-separated log line into timestamp, level, method and message. The constructor
 * splits the line at its first three tabs. Everything after the third tab, further tabs included,
 * becomes the message.
 */
using System;
using System.Collections.Generic;
using SoldeNex.Net.Core.Log;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    public class LogEntry
    {
        /// <summary>
        /// Level names match case-sensitively; an unrecognised name leaves logType at
        /// default(LogLevel).
        /// </summary>
        static readonly IDictionary<string, LogLevel> logLevels = new Dictionary<string, LogLevel>
                                                                      {
                                                                          {"DEBUG", LogLevel.Debug},
                                                                          {"INFO", LogLevel.Info},
                                                                          {"WARN", LogLevel.Warn},
                                                                          {"ERROR", LogLevel.Error},
                                                                          {"FATAL", LogLevel.Fatal}
                                                                      };

        readonly LogLevel logType;

        public string Text { get; private set; }
        public string Timestamp { get; private set; }

        public string TimeOfDay
        {
            get 
            {
                // For a timestamp "d 12:30:05" this returns "12:30:05". With no space, IndexOf
                // gives -1 and the whole timestamp is returned.
                int j = Timestamp.IndexOf(' ');
                return Timestamp.Substring(j + 1);
            }
        }

        public LogLevel LogType
        {
            get { return logType; }
        }

        public string Method { get; private set; }
        public string Message { get; private set; }

        public LogEntry(string text)
        {
            // The line needs at least three tabs; with fewer, a later Substring receives a
            // negative index or length and throws. For example, "T\tWARN\tM\tx\ty" gives timestamp
            // T, level Warn, method M and message "x\ty".
            int i = text.IndexOf('\t');
            int j = text.IndexOf('\t', i + 1);
            int k = text.IndexOf('\t', j + 1);

            Text = text;
            Timestamp = text.Substring(0, i);
            logLevels.TryGetValue(text.Substring(i + 1, j - i - 1), out logType);
            Method = text.Substring(j + 1, k - j - 1);
            Message = text.Substring(k + 1);
        }
    }
}
