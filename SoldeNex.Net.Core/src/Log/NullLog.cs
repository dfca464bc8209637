/*
 * A do-nothing ILog: every method discards its input and the level always reads as LogLevel.None,
 * so code can hold a log reference without null checks.
 */
namespace SoldeNex.Net.Core.Log
{
	/// <summary>
	/// Singleton log implementation that masks all log messages.
	/// </summary>
	public class NullLog : ILog
	{
		#region Singleton access

		/// <summary>
		/// The private constructor makes this shared instance the only one, reached through
		/// Instance.
		/// </summary>
		private static readonly ILog instance = new NullLog();
		public static ILog Instance
		{
			get { return instance; }
		}

		#endregion

		#region Public properties

		public LogLevel Level
		{
			get { return LogLevel.None; }
			// Setting the level is ignored, so the reported level stays None.
			set { }
		}

		#endregion

		#region Constructors

		private NullLog()
		{
		}

		#endregion

		#region Implementation of ILog

		public void Debug(string message)
		{
		}

		public void Debug(string format, params object[] args)
		{
		}

		public void Info(string message)
		{
		}

		public void Info(string format, params object[] args)
		{
		}

		public void Warn(string message)
		{
		}

		public void Warn(string format, params object[] args)
		{
		}

		public void Error(string message)
		{
		}

		public void Error(string format, params object[] args)
		{
		}

		public void Fatal(string message)
		{
		}

		public void Fatal(string format, params object[] args)
		{
		}

		#endregion
	}
}
