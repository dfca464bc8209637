using System;
using System.Threading;

using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Log;

namespace SoldeNex.Net.Core.Threading
{
	/// <summary>
	/// Class for managing WorkerModule with separate threads and allowing for
	/// timed intervals between invokes (default is one minute).
	/// </summary>
	public class WorkerThread : IService, ILogger
	{
		#region Private Fields

		readonly EventHandler threadEvent;
		TimeSpan waitingTime;
		/// <summary>
		/// Lower bound on the pause between runs; overrun handlers still rest at least this long.
		/// </summary>
		TimeSpan minimumTime = TimeSpan.FromSeconds(10);

		Thread thread;
		/// <summary>
		/// Internal flag used for aborting thread extra nicely...
		/// </summary>
		volatile bool abort;
		ILog log = NullLog.Instance;
		object sender;

		#endregion

		/// <summary>
		/// Event handler that are being invoked when thread is waking up.
		/// </summary>
		public EventHandler ThreadEvent { get { return threadEvent; } }

		/// <summary>
		/// Whether thread propery is invoking or not.
		/// </summary>
		public bool IsAlive { get { return (thread != null && thread.IsAlive); } }

		/// <summary>
		/// Time to sleep between invoke WorkerThread.ThreadEvent.
		/// </summary>
		public TimeSpan WaitingTime { get { return waitingTime; } set { waitingTime = value; } }

		public TimeSpan MinimumTime { get => minimumTime; set => minimumTime = value; }

		/// <summary>
		/// Gets or sets the logger in WorkerThread.
		/// </summary>
		public ILog Log { get => log; set => log = value ?? NullLog.Instance; }

		/// <summary>
		/// Sets or gets the sender to transfer back to WorkerThread.ThreadEvent.
		/// Defaults to the WorkerThread instance.
		/// </summary>
		public object Sender { get { return sender; } set { sender = value ?? this; } }

		/// <summary>
		/// Constructs a new worker thread for invoking an event in predefined intervals.
		/// </summary>
		/// <param name="threadEvent">Event handler to invoke at interval.</param>
		public WorkerThread(EventHandler threadEvent) : this(threadEvent, TimeSpan.FromMinutes(1))
		{
		}

		/// <summary>
		/// Constructs a new worker thread for invoking an event in predefined intervals.
		/// 
		/// </summary>
		/// <param name="threadEvent">Event handler to invoke at interval.</param>
		/// <param name="waitingTime">Interval between invokes.</param>
		public WorkerThread(EventHandler threadEvent, TimeSpan waitingTime)
		{
			this.threadEvent = threadEvent;
			this.waitingTime = waitingTime;
			sender = this;
		}

		/// <summary>
		/// Starts a new thread.
		/// </summary>
		public void Start()
		{
			lock (this)
			{
				if (IsAlive)
					throw new WorkerThreadException("WorkerThread has already been started");

				abort = false;
				thread = new Thread(new ThreadStart(Run));
				// A background thread does not keep the process alive at shutdown.
				thread.IsBackground = true;
				thread.Start();
			}
			log.Debug("{0}.{1} started", threadEvent.Method.DeclaringType.Name, threadEvent.Method.Name);
		}

		/// <summary>
		/// Stops the internal thread.
		/// </summary>
		public void Stop()
		{
			lock (this)
			{
				if (!IsAlive)
					throw new WorkerThreadException("WorkerThread has already been stopped");

				log.Debug("{0}.{1} shutting down", threadEvent.Method.DeclaringType.Name, threadEvent.Method.Name);
				abort = true;
				// Sleeping max 5 seconds or stopping.
				int i = 500;
				do
				{
					Thread.Sleep(10);
					if (--i == 0)
					{
						log.Debug("{0}.{1} aborting...", threadEvent.Method.DeclaringType.Name, threadEvent.Method.Name);
						try
						{
							thread.Abort();
						}
						catch (Exception ex)
						{
							// If Abort throws, wait for the current run to end; the abort flag
							// then ends the worker loop.
							log.Debug("{0}", ex);
							thread.Join();
						}
					}
				} while (IsAlive);
			}
			log.Debug("{0}.{1} stopped", threadEvent.Method.DeclaringType.Name, threadEvent.Method.Name);
		}

		#region Private Helper Methods
		/// <summary>
		/// Internal Thread function to carry out the work.
		/// </summary>
		void Run()
		{
			DateTime lastLog = DateTime.UtcNow; 
			int executionCount = 0;
			// The first invoke happens only after one full waiting time, not at Start.
			TimeSpan sleep = waitingTime;
			while (!abort)
			{
				// Sleeps in slices of at most 100 ms so abort is seen quickly even when the
				// interval is long.
				int milliSeconds = Math.Min((int)sleep.TotalMilliseconds, 100);
				Thread.Sleep(milliSeconds);
				sleep -= TimeSpan.FromMilliseconds(milliSeconds);
				if (sleep.TotalMilliseconds < 1 && !abort)
				{
					DateTime start = DateTime.UtcNow;
					try
					{
						// In debug mode invokes are logged at most once a minute, and the log line
						// reports how many invokes were skipped.
						if (log.Level == LogLevel.Debug && (DateTime.UtcNow - lastLog).TotalMinutes >= 1)
						{
							if (executionCount > 0)
							{
								log.Debug("Invoking {0}.{1} (called {2} times since last log entry)",
									threadEvent.Method.DeclaringType.Name, threadEvent.Method.Name, executionCount + 1);
							}
							else
							{
								log.Debug("Invoking {0}.{1}", threadEvent.Method.DeclaringType.Name, threadEvent.Method.Name);
							}
							executionCount = 0;
							lastLog = DateTime.UtcNow;
						}
						else
						{
							++executionCount;
						}
						threadEvent(sender, EventArgs.Empty);
					}
					catch (ThreadAbortException)
					{
						// An abort inside the handler ends the loop instead of being logged as an
						// error.
						break;
					}
					catch (Exception ex)
					{
						log.Error("Exception on invoke {0}.{1}: {2}",
							threadEvent.Method.DeclaringType.Name, threadEvent.Method.Name, ex.Message);
						log.Debug("{0}", ex);
					}
					TimeSpan spent = (DateTime.UtcNow - start);
					// The next interval is measured from the start of the run: with a 60 s
					// interval and a 15 s run, the next wait is 45 s.
					sleep = (waitingTime - spent);
					if (sleep < minimumTime)
					{
						sleep = minimumTime;
					}
				}
			}
		}
		#endregion
	}
}
