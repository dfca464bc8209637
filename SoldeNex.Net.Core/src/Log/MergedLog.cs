/*
 * Fans each log call out to every ILog held in the list, in list order, so callers write to one
 * object and all registered logs receive the message. Since the class is itself a List<ILog>, logs
 * are added and removed with the ordinary list methods, and an empty list silently drops every
 * message.
 */
using System.Collections.Generic;

namespace SoldeNex.Net.Core.Log
{
	/// <summary>
	/// Central log implementation that delegates log messages
	/// to all registered log loggers.
	/// </summary>
	public class MergedLog : List<ILog>, ILog
	{
		#region Public properties

		public LogLevel Level
		{
			// Reports the first log's level as the level of the whole set; an empty list reports
			// LogLevel.None. Logs later set to different levels one by one are not reflected here.
			get { return Count == 0 ? LogLevel.None : this[0].Level; }
			// Assigning pushes the same level to every log currently in the list; logs added
			// afterwards keep their own level.
			set
			{
				foreach (ILog log in this)
				{
					log.Level = value;
				}
			}
		}

		#endregion

		#region Constructors

		public MergedLog()
		{
		}

		public MergedLog(ILog log)
		{
			Add(log);
		}

		public MergedLog(params ILog[] logList) : base(logList)
		{
		}

		#endregion

		#region Implementation of ILog

		public void Debug(string message)
		{
			foreach (ILog log in this)
			{
				log.Debug(message);
			}
		}

		public void Debug(string format, params object[] args)
		{
			foreach (ILog log in this)
			{
				log.Debug(format, args);
			}
		}

		public void Info(string message)
		{
			foreach (ILog log in this)
			{
				log.Info(message);
			}
		}

		public void Info(string format, params object[] args)
		{
			foreach (ILog log in this)
			{
				log.Info(format, args);
			}
		}

		public void Warn(string message)
		{
			foreach (ILog log in this)
			{
				log.Warn(message);
			}
		}

		public void Warn(string format, params object[] args)
		{
			foreach (ILog log in this)
			{
				log.Warn(format, args);
			}
		}

		public void Error(string message)
		{
			foreach (ILog log in this)
			{
				log.Error(message);
			}
		}

		public void Error(string format, params object[] args)
		{
			foreach (ILog log in this)
			{
				log.Error(format, args);
			}
		}

		public void Fatal(string message)
		{
			foreach (ILog log in this)
			{
				log.Fatal(message);
			}
		}

		public void Fatal(string format, params object[] args)
		{
			foreach (ILog log in this)
			{
				log.Fatal(format, args);
			}
		}

		#endregion
	}
}
