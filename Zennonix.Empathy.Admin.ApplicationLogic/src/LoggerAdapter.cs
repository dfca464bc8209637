/*
 * Lets a single MergedLog serve both as Ninject's logger and as the application's ILog. Every
 * member forwards to Target, which must be injected before any call. The Ninject overloads that
 * take an exception write two entries at the same level: the formatted message first, then the
 * exception.
 */
using System;
using Ninject.Core;
using Ninject.Core.Logging;
using SoldeNex.Net.Core.Log;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
	public class LoggerAdapter : Ninject.Core.Logging.ILogger, ILog
	{
		[Inject]
		public MergedLog Target
		{
			private get;
			set;
		}

		public Type Type
		{
			get
			{
				// Always reports object, whichever class is logging.
				return typeof(object);
			}
		}
		public bool IsDebugEnabled
		{
			get
			{
				// Only the Debug level enables debug output.
				return Target.Level == LogLevel.Debug;
			}
		}

		public bool IsInfoEnabled
		{
			get
			{
				// These checks assume levels rise in severity from Debug to Fatal, with None
				// excluded explicitly.
				return Target.Level != LogLevel.None && Target.Level <= LogLevel.Info;
			}
		}

		public bool IsWarnEnabled
		{
			get
			{
				// Under that ordering, a Level of Info enables Warn and a Level of Error does not.
				return Target.Level != LogLevel.None && Target.Level <= LogLevel.Warn;
			}
		}

		public bool IsErrorEnabled
		{
			get
			{
				return Target.Level != LogLevel.None && Target.Level <= LogLevel.Error;
			}
		}


		public bool IsFatalEnabled
		{
			get
			{
				// Under the same ordering, every level from Debug through Fatal enables Fatal
				// output.
				return Target.Level != LogLevel.None && Target.Level <= LogLevel.Fatal;
			}
		}


		public void Debug(Exception exception, string format, params object[] args)
		{
			Target.Debug(format, args);
			// The exception is passed as an argument rather than as the format, so braces in its
			// text cannot break the formatting.
			Target.Debug("{0}", exception);
		}

		public void Info(Exception exception, string format, params object[] args)
		{
			Target.Info(format, args);
			Target.Info("{0}", exception);
		}

		public void Warn(Exception exception, string format, params object[] args)
		{
			Target.Warn(format, args);
			Target.Warn("{0}", exception);
		}

		public void Error(Exception exception, string format, params object[] args)
		{
			Target.Error(format, args);
			Target.Error("{0}", exception);
		}

		public void Fatal(Exception exception, string format, params object[] args)
		{
			Target.Fatal(format, args);
			Target.Fatal("{0}", exception);
		}

		#region ILog Members

		public LogLevel Level
		{
			get
			{
				// Reads and writes pass straight through to Target, so setting Level here changes
				// all the Is...Enabled checks above.
				return Target.Level;
			}
			set { Target.Level = value; }
		}

		public void Debug(string message)
		{
			Target.Debug(message);
		}

		public void Info(string message)
		{
			Target.Info(message);
		}

		public void Warn(string message)
		{
			Target.Warn(message);
		}

		public void Error(string message)
		{
			Target.Error(message);
		}

		public void Fatal(string message)
		{
			Target.Fatal(message);
		}

		public void Debug(string format, params object[] args)
		{
			Target.Debug(format, args);
		}

		public void Info(string format, params object[] args)
		{
			Target.Info(format, args);
		}

		public void Warn(string format, params object[] args)
		{
			Target.Warn(format, args);
		}

		public void Error(string format, params object[] args)
		{
			Target.Error(format, args);
		}

		public void Fatal(string format, params object[] args)
		{
			Target.Fatal(format, args);
		}

		#endregion
	}
}
