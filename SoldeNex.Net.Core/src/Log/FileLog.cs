using System;
using System.IO;
using System.Collections.Generic;

namespace SoldeNex.Net.Core.Log
{
	using System.Text;

	/// <summary>
	/// A simple implementation of <see cref="ILog"/> that outputs to file.
	/// </summary>
	public class FileLog : ILog, IDisposable
	{
		private readonly string fileNameFormat;
		private FileStream fileStream = null;
		private DateTime fileTimestamp;
		/// <summary>
		/// For all three limits, 0 means no limit.
		/// </summary>
		private long limitSizePerFile = 0;
		private long limitSizeOverall = 0;
		private int limitNumberOfFiles = 0;
		private bool errorPrinted = false;
		private string currentFileName;
		private bool disposed;

		/// <summary>
		/// Occurs before deleting an old log file that the library judges to be no longer needed.<br/>
		/// If you want to move that file instead of deleting it, set <see cref="DeleteFileEventArgs.CancelDelete"/>
		/// property of the event data to <see langword="true"/> and move the log file about to be deleted.
		/// </summary>
		public event DeleteFileEventHandler FileDeleting;
		/// <summary>
		/// Occurs before the active log file is closed, for whatever reason.<br/>
		/// You can use this event to save internal state information about itself.
		/// </summary>
		public event FileEventHandler FileClosing;
		/// <summary>
		/// Occurs, after the log file has been just opened.<br/>
		/// You can use this event to restore information about the fact that the log has just been
		/// opened.
		/// </summary>
		/// <remarks>
		/// You can replace the opened log file by setting <see cref="FileEventArgs.FileStream"/> property
		/// of the event data.
		/// </remarks>
		public event FileEventHandler FileOpened;

		/// <summary>
		/// The filename format.
		/// </summary>
		public string FileNameFormat
		{
			get { return fileNameFormat; }
		}
		/// <summary>
		/// Maximum size in bytes of one log file. New file will be created, when this size is achieved. Set to 0 to ignore.
		/// </summary>
		/// <exception cref="ArgumentException">The <paramref name="value"/> is negative.</exception>
		public long LimitSizePerFile
		{
			get { return limitSizePerFile; }
			set
			{
				if (value < 0L)
					throw new ArgumentException("LimitSizePerFile must be positive or zero");
				limitSizePerFile = value;
			}
		}
		/// <summary>
		/// Maximum size in bytes of all files combined. Old files will be deleted, when this limit has achieved. Set to 0 to ignore.
		/// </summary>
		/// <exception cref="ArgumentException">The <paramref name="value"/> is negative.</exception>
		public long LimitSizeOverall
		{
			get { return limitSizeOverall; }
			set
			{
				if (value < 0L)
					throw new ArgumentException("LimitSizeOverall must be positive or zero");
				limitSizeOverall = value;
			}
		}
		/// <summary>
		/// Maximum number of log files should exist. Old ones will be deleted, when this limit has achieved. Set to 0 to ignore.
		/// </summary>
		/// <exception cref="ArgumentException">The <paramref name="value"/> is negative.</exception>
		public int LimitNumberOfFiles
		{
			get { return limitNumberOfFiles; }
			set
			{
				if (value < 0)
					throw new ArgumentException("LimitNumberOfFiles must be positive or zero");
				limitNumberOfFiles = value;
			}
		}
		/// <summary>
		/// Creates new instance. The files will be output into given filename with date suffix.<br/>
		/// If you set logger in <paramref name="fileNameFormat"/> to something like 'C:\logs\mylog_{0:yyyy-MM-dd}.log', the resulting files will be:<br/>
		/// <c>mylog_2010-02-19.log</c><br/>
		/// <c>mylog_2010-02-20.log</c><br/>
		/// <c>mylog_2010-02-21.log</c><br/>
		/// <c>etc.</c><br/>
		/// The filename format must follow following format:<br/>
		/// http://go.microsoft.com/fwlink/?LinkId=109953
		/// </summary>
		public FileLog(string fileNameFormat)
		{
			this.fileNameFormat = fileNameFormat;
		}

		/// <summary>
		/// Releases resources taken by the logger.
		/// </summary>
		~FileLog()
		{
			Dispose(false);
		}

		/// <summary>
		/// Raises <see cref="FileDeleting"/> event.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnFileDeleting(DeleteFileEventArgs e)
		{
			if (FileDeleting != null)
				FileDeleting(this, e);
		}
		/// <summary>
		/// Raises <see cref="FileClosing"/> event.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnFileClosing(FileEventArgs e)
		{
			if (FileClosing != null)
				FileClosing(this, e);
		}
		/// <summary>
		/// Raises <see cref="FileOpened"/> event.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected virtual void OnFileOpened(FileEventArgs e)
		{
			if (FileOpened != null)
				FileOpened(this, e);
		}

		private void Out(string type, string message)
		{
			string fullMessage = LogFormatter.Format(type, message) + "\r\n";
			// Formatting happens outside the lock. Only the file access is serialized.
			lock (this)
			{
				WriteLine(fullMessage);
			}
		}
		/// <summary>
		/// Writes <paramref name="fullMessage"/> into log file.
		/// </summary>
		/// <param name="fullMessage">Data to be written into log file.</param>
		protected void WriteLine(string fullMessage)
		{
			try
			{
				// fileTimestamp starts at DateTime.MinValue, so the first write always passes
				// through here. After that, a change of day closes the current file so the next
				// one gets the new date.
				if (fileTimestamp != DateTime.Today)
				{
					if (fileStream != null)
					{
						CloseLogFileStream();
					}
					fileTimestamp = DateTime.Today;
				}
				if (fileStream == null)
				{
					// Pruning runs only while no file is open: on the first write, after a day
					// change, or after the size limit closed the file.
					CheckLimits();
					OpenLogFileStream();
				}
				byte[] b = Encoding.UTF8.GetBytes(fullMessage);
				fileStream.Write(b, 0, b.Length);
				fileStream.Flush();
				// The file is closed only after the write that reaches the limit, so it can exceed
				// the limit by one message. With a limit of 1000 and a 990-byte file, a 30-byte
				// message leaves 1020 bytes, and the next write opens a new file.
				if ((limitSizePerFile > 0) && (fileStream.Length >= limitSizePerFile))
				{
					CloseLogFileStream();
				}
			}
			catch (Exception ex)
			{
				// Only the first failure is reported to standard error. The message is dropped,
				// and because fileStream stays null after a failed open, every later write tries
				// again.
				if (!errorPrinted)
				{
					// write into log
					ConsoleLog cl = new ConsoleLog(Console.Error);
					cl.Fatal("Unable to write log messages to a file.");
					cl.Fatal(ex.ToString());
					errorPrinted = true;
				}
			}
		}
		/// <summary>
		/// Checks, whether size or number of log files does not exceed given limits.
		/// </summary>
		private void CheckLimits()
		{
			// Putting "*" in place of the date placeholder turns the format into a wildcard that
			// matches every daily file and its split parts. For example,
			// 'C:\logs\mylog_{0:yyyy-MM-dd}.log' becomes 'C:\logs\mylog_*.log'. A string argument
			// ignores the date format specifier.
			string filter = string.Format(fileNameFormat, "*");
			string path = Path.GetDirectoryName(filter);
			// A name without a directory part yields an empty path, which means the current
			// directory.
			if (string.IsNullOrEmpty(path)) path = ".";
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
			if (limitSizeOverall > 0 || limitNumberOfFiles > 0)
			{
				Dictionary<string, long> files = new Dictionary<string, long>();
				Dictionary<string, DateTime> times = new Dictionary<string, DateTime>();
				bool repeat;
				do
				{
					repeat = false;
					long totalSize = 0;
					DateTime olderTime = DateTime.MaxValue;
					string olderFile = null;
					string[] fileList = Directory.GetFiles(path, Path.GetFileName(filter));
					// With no overall size limit and the file count within range, the scan is
					// skipped and olderFile stays null, which ends the loop.
					if (limitSizeOverall > 0 || fileList.Length >= limitNumberOfFiles)
					{
						long fileLength;
						DateTime lastTime;
						FileStream fs;
						foreach (string file in fileList)
						{
							// Sizes and write times are cached across passes, so each file is
							// opened only once per check. Files deleted in an earlier pass simply
							// no longer appear in the next listing.
							if (!files.TryGetValue(file, out fileLength) || !times.TryGetValue(file, out lastTime))
							{
								// ReadWrite sharing lets the length be read while another process
								// still has the file open for writing.
								fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
								using (fs)
								{
									totalSize += fs.Length;
									files[file] = fs.Length;
								}
								lastTime = File.GetLastWriteTime(file);
								times[file] = lastTime;
							}
							else
							{
								totalSize += fileLength;
							}
							// The oldest file is the one with the earliest last write time. On a
							// tie, the file listed first wins.
							if (lastTime < olderTime)
							{
								olderTime = lastTime;
								olderFile = file;
							}
						}
					}
					if (olderFile != null)
						if ((limitSizeOverall > 0 && totalSize > limitSizeOverall) ||
							(limitNumberOfFiles > 0 && fileList.Length >= limitNumberOfFiles))
						{
							// When both limits are exceeded, SizeLimitReached is reported.
							DeleteFileEventArgs dele = new DeleteFileEventArgs(olderFile, limitSizeOverall > 0 && totalSize > limitSizeOverall ? DeleteFileReason.SizeLimitReached : DeleteFileReason.NumberOfFilesLimitReached);
							OnFileDeleting(dele);
							if (!dele.CancelDelete)
								File.Delete(olderFile);
							// The loop repeats after a cancelled delete only when the handler moved
							// the file away, so the next pass works on the directory as it left it.
							repeat = !dele.CancelDelete || !File.Exists(olderFile);
						}
				}
				while (repeat);
			}
		}
		/// <summary>
		/// Opens the log file.
		/// </summary>
		private void OpenLogFileStream()
		{
			string logFile = string.Format(fileNameFormat, DateTime.Now);
			int split = 1;
			fileStream = new FileStream(logFile, FileMode.Append, FileAccess.Write, FileShare.Read);
			currentFileName = logFile;
			// A file for today that is already at the limit is skipped by trying numbered names,
			// e.g. mylog.log, then mylog_1.log, then mylog_2.log, until one is below the limit.
			while (limitSizePerFile > 0 && fileStream.Length >= limitSizePerFile)
			{
				try
				{
					fileStream.Close();
				}
				catch { }
				fileStream = null;
				int i = logFile.LastIndexOf('.');
				string filename;
				// A dot at index 0 or no dot at all means the number is appended at the end
				// instead of before the extension.
				if (i > 0)
					filename = string.Format("{0}_{1}{2}", logFile.Substring(0, i), split, logFile.Substring(i));
				else
					filename = string.Format("{0}_{1}", logFile, split);
				split++;
				fileStream = new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.Read);
				currentFileName = filename;
			}
			FileEventArgs openedArgs = new FileEventArgs(fileStream, currentFileName);
			OnFileOpened(openedArgs);
			// A handler may swap in its own stream. A null result keeps the stream opened here.
			fileStream = openedArgs.FileStream ?? fileStream;
		}
		/// <summary>
		/// Closes the current log file.
		/// </summary>
		private void CloseLogFileStream()
		{
			try
			{
				OnFileClosing(new FileEventArgs(fileStream, currentFileName));
				fileStream.Close();
			}
			catch { }
			// The stream is cleared even if the handler or Close threw, so the next write opens a
			// fresh file.
			fileStream = null;
		}

		private LogLevel level = LogLevel.Info;
		/// <summary>
		/// Sets the log priority. Only messages with priority higher or equal to this value will be written into log.
		/// </summary>
		public LogLevel Level
		{
			get { return level; }
			set { level = value; }
		}
		/// <summary>
		/// Logs the specified message with priority <see cref="LogLevel.Debug"/>.
		/// </summary>
		/// <param name="message">Message to be logged.</param>
		public virtual void Debug(string message)
		{
			// Debug is written only when the level is exactly Debug.
			if (level == LogLevel.Debug)
				Out("DEBUG", message);
		}
		/// <summary>
		/// Logs the specified message with priority <see cref="LogLevel.Debug"/>.
		/// </summary>
		/// <param name="format">The .Net string format.</param>
		/// <param name="args">Arguments to <paramref name="format"/></param>        
		public virtual void Debug(string format, params object[] args)
		{
			if (level == LogLevel.Debug)
				Out("DEBUG", string.Format(format, args));
		}
		/// <summary>
		/// Logs the specified message with priority <see cref="LogLevel.Info"/>.
		/// </summary>
		/// <param name="message">Message to be logged.</param>
		public virtual void Info(string message)
		{
			// None is excluded explicitly, so the ordering comparison alone does not decide it.
			if (level != LogLevel.None && level <= LogLevel.Info)
				Out("INFO", message);
		}
		/// <summary>
		/// Logs the specified message with priority <see cref="LogLevel.Info"/>.
		/// </summary>
		/// <param name="format">The .Net string format.</param>
		/// <param name="args">Arguments to <paramref name="format"/></param>        
		public virtual void Info(string format, params object[] args)
		{
			if (level != LogLevel.None && level <= LogLevel.Info)
				Out("INFO", string.Format(format, args));
		}
		/// <summary>
		/// Logs the specified message with priority <see cref="LogLevel.Warn"/>.
		/// </summary>
		/// <param name="message">Message to be logged.</param>
		public virtual void Warn(string message)
		{
			if (level != LogLevel.None && level <= LogLevel.Warn)
				Out("WARN", message);
		}
		/// <summary>
		/// Logs the specified message with priority <see cref="LogLevel.Warn"/>.
		/// </summary>
		/// <param name="format">The .Net string format.</param>
		/// <param name="args">Arguments to <paramref name="format"/></param>        
		public virtual void Warn(string format, params object[] args)
		{
			if (level != LogLevel.None && level <= LogLevel.Warn)
				Out("WARN", string.Format(format, args));
		}
		/// <summary>
		/// Logs the specified message with priority <see cref="LogLevel.Error"/>.
		/// </summary>
		/// <param name="message">Message to be logged.</param>
		public virtual void Error(string message)
		{
			if (level != LogLevel.None && level <= LogLevel.Error)
				Out("ERROR", message);
		}
		/// <summary>
		/// Logs the specified message with priority <see cref="LogLevel.Error"/>.
		/// </summary>
		/// <param name="format">The .Net string format.</param>
		/// <param name="args">Arguments to <paramref name="format"/></param>        
		public virtual void Error(string format, params object[] args)
		{
			if (level != LogLevel.None && level <= LogLevel.Error)
				Out("ERROR", string.Format(format, args));
		}
		/// <summary>
		/// Logs the specified message with priority <see cref="LogLevel.Fatal"/>.
		/// </summary>
		/// <param name="message">Message to be logged.</param>
		public virtual void Fatal(string message)
		{
			if (level != LogLevel.None && level <= LogLevel.Fatal)
				Out("FATAL", message);
		}
		/// <summary>
		/// Logs the specified message with priority <see cref="LogLevel.Fatal"/>.
		/// </summary>
		/// <param name="format">The .Net string format.</param>
		/// <param name="args">Arguments to <paramref name="format"/></param>        
		public virtual void Fatal(string format, params object[] args)
		{
			if (level != LogLevel.None && level <= LogLevel.Fatal)
				Out("FATAL", string.Format(format, args));
		}

		/// <summary>
		/// Determines whether the instance has been disposed.
		/// </summary>
		protected bool Disposed
		{
			get { return disposed; }
		}
		/// <summary>
		/// Releases resources taken by the instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Releases resources taken by the instance.
		/// </summary>
		/// <param name="disposing">If set to <see langword="true" />, also managed resources will be destroyed.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				// Only an explicit Dispose closes the stream through CloseLogFileStream, so
				// FileClosing is never raised from the finalizer.
				if (disposing)
				{
					if (fileStream != null)
						CloseLogFileStream();
				}
			}
			disposed = true;
		}
	}
}
