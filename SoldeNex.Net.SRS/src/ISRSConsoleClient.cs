/*
 * Declares the remote console operations: clearing, reading and sending commands to the server
 * console, and listing and reading server log files.
 */
using System;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Log;

namespace SoldeNex.Net.SRS
{
	/// <summary>
	/// The interface for SRS console client.
	/// </summary>
	public interface ISRSConsoleClient : ILogger, IDisposable
	{
		void ResetConsoleLog();
		string RequestConsoleLog();
		void SendConsoleCommand(string command);

		string[] RequestLogFiles();
		int RequestLogFileSize(string fileName);
		/// <summary>
		/// The implementation swaps reversed times, then reads the text between the log positions
		/// of the two timestamps.
		/// </summary>
		string RequestLogText(string fileName, TimeSpan timeFrom, TimeSpan timeTo);
	}
}
