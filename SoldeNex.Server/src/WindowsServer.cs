using System;
using System.Collections.Generic;
using System.Threading;
using SoldeNex.Net.Console;
using SoldeNex.Net.Core.Log;
using SoldeNex.Server.RequestProcessing;

namespace SoldeNex.Server
{
	/// <summary>
	/// A base class for implementing AlriTra Windows Services. This class is responsible for starting/stopping the
	/// AlriTra server. A concrete implementation must be provided by subclassing and implementing the service startup and 
	/// shutdown methods.
	/// </summary>
	public abstract class WindowsServer : IWindowsServer, IDisposable
	{
		#region Variables

		private readonly MergedLog log = new MergedLog();
		private FileLog fileLog;
		private string fileLogConfiguration;
		private IAssemblyContext context = new AssemblyContext();
		private readonly IRuntimeState runtimeState = new RuntimeState();

		private readonly StringLog remoteLog = new StringLog(100);

		#endregion Variables

		#region Constructors

		protected WindowsServer() { }

		#endregion Constructors

		public abstract string DefaultServiceName { get; }

		protected abstract void OnStartup();

		protected abstract void OnStarted();

		protected abstract void OnShutdown();

		/// <summary>
		/// The server's log.
		/// </summary>
		public ILog Log
		{
			get { return log; }
		}

		/// <summary>
		/// Provides access to the server's environment.
		/// </summary>
		public IAssemblyContext Context
		{
			get { return context; }
			protected set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				context = value;
			}
		}

		/// <summary>
		/// The file version of the server's assembly.
		/// </summary>
		public string Version
		{
			get { return context.FileVersion; }
		}

		/// <summary>
		/// Indicates the status of the server process.
		/// </summary>
		public IRuntimeState RuntimeState
		{
			get { return runtimeState; }
		}

		/// <summary>
		/// Provides access to the server's command line debug console (if the server is running in debug mode), 
		/// or <see langword="null" /> otherwise.
		/// </summary>
		public ILog ConsoleLog { get; set; }

		/// <summary>
		/// Provides access to the SAP SRS system log.
		/// </summary>
		public ILog SystemLog { get; set; }

		/// <summary>
		/// Provides access to remote debug log
		/// </summary>
		public StringLog RemoteLog
		{
			get { return remoteLog; }
		}

		/// <summary>
		/// Provides access to the AlriTra SRS repository connection.
		/// </summary>
		protected IRepositoryConnection RepositoryConnection { get; private set; }

		#region Destructors

		~WindowsServer()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Null when the connection was never established.
				if (RepositoryConnection != null)
				{
					RepositoryConnection.Dispose();
				}

				CloseFileLog();
			}
		}

		#endregion Destructors

		/// <summary>
		/// Starts the server's main loop.
		/// </summary>
		public void Run()
		{
			if (SetUp())
			{
				while (RuntimeState.Active)
				{
					// Polls every 100 ms, so a Shutdown is noticed within about that time.
					Thread.Sleep(100);
				}

				CleanUp();
			}
		}

		private bool SetUp()
		{
			using (new StartupLog(log))
			{
				InitializeLogs();

				// Active is set before the repository connects, so a Shutdown during startup
				// clears it and the main loop ends at once.
				RuntimeState.Active = true;
				try
				{
					InitializeRepository();

					OnStartup();
				}
				catch (Exception exception)
				{
					Log.Error("{0}", exception);
					Thread.Sleep(5000);
					Abort();

					// Returning false makes Run skip both the loop and CleanUp.
					return false;
				}
			}

			Log.Info("Server started.");

			try
			{
				UpdateServerStatus(ServerStatus.Running);
				OnStarted();
			}
			catch (Exception exception)
			{
				Log.Error("{0}", exception);
				// SetUp still returns true here; Shutdown has cleared Active, so Run skips the
				// loop and still calls CleanUp and OnShutdown.
				Shutdown("Failed to start server process");
			}

			return true;
		}

		private void CleanUp()
		{
			try
			{
				OnShutdown();
				UpdateServerStatus(ServerStatus.Stopped);
			}

			catch (Exception exception)
			{
				Log.Error("{0}", exception);
			}

			Log.Info("Server stopped.");
			RuntimeState.Aborted = true;
		}

		private void InitializeLogs()
		{
			ConsoleCommandExecutor.Register(new DebugCommand(RemoteLog));
			foreach (var logger in new ILog[] { ConsoleLog, RemoteLog })
			{
				if (logger != null)
				{
					log.Add(logger);
				}
			}
			// The null check runs after the merged log is filled, so NullLog is never added to it.
			// Later code can use ConsoleLog and SystemLog without null checks.
			if (ConsoleLog == null)
			{
				ConsoleLog = NullLog.Instance;
			}
			if (SystemLog == null)
			{
				SystemLog = NullLog.Instance;
			}
		}

		#region Server

		public virtual void Shutdown(string reason)
		{
			Log.Info("Shut down server. Reason: {0}", reason);
			RuntimeState.Active = false;
		}

		public virtual void Pause(string reason)
		{
			if (!RuntimeState.Suspended)
			{
				Log.Info("Set server in SUSPENDED mode. Reason: {0}", reason);
				RuntimeState.Suspended = true;
			}
		}

		public virtual void Continue(string reason)
		{
			if (RuntimeState.Suspended)
			{
				Log.Info("Set server back in RUNNING mode. Reason: {0}", reason);
				RuntimeState.Suspended = false;
			}
		}

		protected virtual void Abort()
		{
			RuntimeState.Abort();
		}

		private void InitializeRepository()
		{
			try
			{
				var connector = new RepositoryConnector(context.Configuration) { Log = Log };
				connector.Validate();
				connector.Connect(connection =>
					{
						// Assigned first because RefreshLoggingConfiguration and
						// UpdateServerStatus read RepositoryConnection.
						RepositoryConnection = connection;
						RepositoryConnection.Initialize(context.Configuration.SrsServerObject);
						RefreshLoggingConfiguration();
						UpdateServerStatus(ServerStatus.Starting);
						// Subscribes only after the first refresh, so change events see an
						// initialized connection.
						RepositoryConnection.ServerObjectChanged += OnServerObjectChanged;
					});
			}
			catch (Exception exception)
			{
				// Writes to SystemLog rather than Log, then rethrows so SetUp aborts.
				SystemLog.Fatal("Unable to connect to the AlriTra System Repository Server. Server STOPPED.\r\n{0}", exception.Message);
				throw;
			}
		}

		private void OnServerObjectChanged(object sender, EventArgs e)
		{
			RefreshLoggingConfiguration();
		}

		private void RefreshLoggingConfiguration()
		{
			var loggingConfiguration = new LoggingConfiguration(RepositoryConnection.ServerObject);
			remoteLog.Level = loggingConfiguration.RemoteLogLevel;
			ConsoleLog.Level = loggingConfiguration.RemoteLogLevel;

			// fileLogConfiguration starts null, so the first refresh builds a file log unless the
			// retrieved string is also null. Later refreshes rebuild it only when the text
			// changes.
			if (fileLogConfiguration != loggingConfiguration.RetrieveFileLogConfigurationAsString())
			{
                fileLogConfiguration = loggingConfiguration.RetrieveFileLogConfigurationAsString();
                // The old file log is removed from the merged log before the new one is added, so
                // no message goes to both.
                CloseFileLog();
                fileLog = FileLogFactory.Create(loggingConfiguration);
                if (fileLog != null)
                {
                    log.Add(fileLog);
                }
            }
        }

        private void CloseFileLog()
        {
            if (fileLog != null)
            {
                log.Remove(fileLog);
                fileLog.Dispose();
            }
        }

        /// <summary>
        /// Requires RepositoryConnection to be set; it is null until the connect callback runs.
        /// </summary>
        protected void UpdateServerStatus(ServerStatus newStatus)
        {
            RuntimeState.Status = newStatus;
            RepositoryConnection.UpdateServerObject(this);
        }

        #endregion Server
    }
}
