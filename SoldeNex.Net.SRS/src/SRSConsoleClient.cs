using System;
using System.Net.Sockets;

using SoldeNex.Net.Core;

namespace SoldeNex.Net.SRS
{
	/// <summary>
	/// Remote management console client.
	/// </summary>
	public class SRSConsoleClient : WebServiceClient, ISRSConsoleClient
	{
		private ConsoleHelper helper;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="server">Server URL.</param>
		public SRSConsoleClient(string server) : base(server, null)
		{
			// The helper receives this client and is used for log-file size and time-stamp
			// lookups.
			helper = new ConsoleHelper(this);
		}

		/// <exclude />
		protected override void Dispose(bool disposing) 
		{
			base.Dispose(disposing);
		}
			
		/// <summary>
		/// Clears console log.
		/// </summary>
		public void ResetConsoleLog()
		{
			CallWebService(true, false, new WebServiceCallback(delegate()
			{
				ConfigService.ResetConsoleLog(SessionId);
				return null;
			}));
		}

		/// <summary>
		/// Gets all console buffer.
		/// </summary>
		/// <returns>
		/// String containing console messages.
		/// </returns>
		public string RequestConsoleLog()
		{
			return (string)CallWebService(true, false, new WebServiceCallback(delegate()
			{
				return ConfigService.GetConsoleLog(SessionId);
			}));
		}

		/// <summary>
		/// Sends a command to console.
		/// </summary>
		/// <param name="command">Console command.</param>
		public void SendConsoleCommand(string command)
		{
			CallWebService(true, false, new WebServiceCallback(delegate()
			{
				ConfigService.SendConsoleCommand(SessionId, command);
				return null;
			}));
		}

		/// <summary>
		/// Gets the list of available log files.
		/// </summary>
		/// <returns>Array of log file names.</returns>
		public string[] RequestLogFiles()
		{
			return (string[])CallWebService(true, false, new WebServiceCallback(delegate()
			{
				return ConfigService.GetLogFiles(SessionId);
			}));
		}

		/// <summary>
		/// Gets the size of the specified log file.
		/// </summary>
		/// <param name="fileName">Log file name.</param>
		/// <returns>Size of the log file.</returns>
		public int RequestLogFileSize(string fileName)
		{
			return helper.CalculateLogFileSize(fileName);
		}

		/// <summary>
		/// Gets contents of the log file marked from specified log time.
		/// </summary>
		/// <param name="fileName">Log file name to get records from.</param>
		/// <param name="timeFrom">The log record time marking starting position.</param>
		/// <param name="timeTo">The log record time marking ending position.</param>
		/// <returns>
		/// Log file records since specified log record time to specified log record time.
		/// </returns>
		public string RequestLogText(string fileName, TimeSpan timeFrom, TimeSpan timeTo)
		{
			// Reversed bounds are swapped, so for example 10:00 to 09:00 reads the range 09:00 to
			// 10:00.
			if(timeFrom > timeTo)
			{
				TimeSpan tm = timeFrom;
				timeFrom = timeTo;
				timeTo = tm;
			}

			// Both positions come from the helper; the text length is their difference, so equal
			// times give a length of zero.
			int startIndex = helper.FindTimeStampInLogFile(fileName, timeFrom);
			int endIndex = helper.FindTimeStampInLogFile(fileName, timeTo);			
			// Calls the internal overload taking a start index and a length.
			return RequestLogText(fileName, startIndex, endIndex - startIndex);
		}

		internal string RequestLogText(string fileName, int startIndex, int length)
		{
			return (string)CallWebService(true, false, new WebServiceCallback(delegate()
			{
				return ConfigService.GetLogText(SessionId, fileName, startIndex, length);
			}));
		}
	}
}
