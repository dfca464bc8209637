using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;


namespace SoldeNex.Net.Core.Log
{
	/// <summary>
	/// Static helper class for generating Log-Messages.  The Log-Message
	/// can be formatted and has got a timestamp and contains the 
	/// calling method-name.
	/// </summary>
	internal static class LogFormatter
    {
        #region Public Methods

        /// <summary>
        ///     Formats a message: Mit Zeitstempel und dem Methoden-namen (oder ?.?
        ///     wenn dieser nicht ermittelt werden konnte) mit vollem Klassennamen,
        ///     und der Message im durch Tabs separierte Textform.
        /// </summary>
        /// <param name="type">Message-Typ-Text.</param>
        /// <param name="message">Die eigentliche Log-Message.</param>
        public static string Format(string type, string message)
        {
            // Uses the full class-qualified method name.
            return Format(type, message, false);
        }

        /// <summary>
        ///     Formats a message: Mit Zeitstempel und dem Methoden-namen (oder ?.?
        ///     wenn dieser nicht ermittelt werden konnte), mit oder ohne vollem
        ///     Klassennamen, und der Message im durch Tabs separierte Textform.
        /// </summary>
        /// <param name="type">Message-Typ-Text.</param>
        /// <param name="message">The Log-Message.</param>
        /// <param name="logShortMethodName">
        ///     <see langword="true"/> if the method should log the short method name 
        ///     ("Format" instead of "LogFormatter.Format").
        /// </param>
        public static string Format(string type, string message, bool logShortMethodName)
        {
            // Get the calling method.
            StackTrace trace = new StackTrace();
            // Stays null when the trace has fewer than three frames, which leaves the "?.?"
            // placeholder.
            MethodBase method = null;

            // skip ILog.* frames
            for (int i = 2; trace.FrameCount > i && typeof(ILog).IsAssignableFrom((method = trace.GetFrame(i).GetMethod()).ReflectedType); i++)
            { }

            string methodName = "?.?";
            if (method != null)
            {
                // if we go out via ExecutionContext.Run, start matching again
                if (method.ReflectedType == typeof(ExecutionContext))
                {
                    // Restarts from frame 0 and stops at the first frame that is not an ILog
                    // frame, or at LogFormatter itself.
                    for (int i = 0; trace.FrameCount > i; i++)
                    {
                        if (!(typeof(ILog).IsAssignableFrom((method = trace.GetFrame(i).GetMethod()).ReflectedType) && method.ReflectedType != typeof(LogFormatter)))
                            break;
                    }
                }

                // Example: method Save on type App.Store gives "Save" when short, or
                // "App.Store.Save" otherwise.
                methodName = logShortMethodName
                    ? method.Name
                    : string.Format("{0}.{1}", method.ReflectedType.FullName, method.Name);
			}

            // Finally we formatt the message.
            return string.Format("{0}\t{1}\t{2}\t{3}", DateTime.Now, type, methodName, message);
        }
        #endregion
	}
}
