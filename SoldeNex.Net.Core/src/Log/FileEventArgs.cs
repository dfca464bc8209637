using System;
using System.IO;

namespace SoldeNex.Net.Core.Log
{
	/// <summary>
	/// Provides information about a file opened and closed events.
	/// </summary>
    public class FileEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets filestream of the current file.
        /// </summary>
        public FileStream FileStream { get; set; }

        /// <summary>
        /// Gets the name of the log file.
        /// </summary>
        public string FileName { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public FileEventArgs(FileStream fileStream, string fileName)
        {
            // The setter is public so that an OnFileOpened handler can swap in a reopened stream.
            FileStream = fileStream;
            FileName = fileName;
        }
    }
}
