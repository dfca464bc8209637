namespace SoldeNex.Server {
    #region Using Directives

    using System;
    using System.Diagnostics;
    using System.ServiceProcess;
    using System.Threading;

    using SoldeNex.Net.Core.Log;
    #endregion

    /// <summary>
    /// Base for hosting an IWindowsServer as a Windows service; the server runs on its own thread
    /// so OnStart can return once it is up.
    /// </summary>
    public abstract class WindowsService : ServiceBase {
        #region Fields

        /// <summary>
        /// This timespan defines the maximum time the service waits for the server to start up.
        /// </summary>
        static readonly TimeSpan ServiceStartTime = TimeSpan.FromSeconds(20);

        /// <summary>
        /// The thread the server runs on.
        /// </summary>
        Thread serverThread;
        readonly IWindowsServer server;
        #endregion

        protected IWindowsServer Server {
            get { return server; }
        }

        #region Constructor

        /// <summary>
        /// Creates an instance of the <see cref="WindowsService"/>- class.
        /// </summary>
        /// <param name="server">
        /// An <see cref="IWindowsServer"/> the service class will control. Must be 
        /// not <c><lang langref="null"/></c>
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If server is null.
        /// </exception>
        protected WindowsService(IWindowsServer server) {
            // The null check comes first because InitializeComponent reads
            // server.DefaultServiceName.
            if (server == null) {
                throw new ArgumentNullException("server");
            }
            this.server = server;
            // ServiceName must be set before the service is installed or run, so it is set in the
            // constructor.
            InitializeComponent();
        }
        #endregion

        #region Private Member Functions

        /// <summary>
        /// Initializes the Service. Sets the initial options of the Service.
        /// </summary>
        void InitializeComponent() {
            AutoLog = false;
            CanPauseAndContinue = true;
            CanShutdown = true;
            ServiceName = server.DefaultServiceName;
        }
        #endregion

        #region Overrides
        protected override void OnStart(string[] args) {
            StartService();
        }

        protected override void OnStop() {
            StopService("Service stop requested by Windows");
        }

        protected override void OnShutdown() {
            StopService("Windows shut down in progress");
        }

        protected override void OnPause() {
            server.Pause("Service pause requested by Windows");
        }

        protected override void OnContinue() {
            server.Continue("Service continue requested by Windows");
        }
        #endregion

        #region Service Management

        /// <summary>
        /// Starts the <see cref="Server"/> by calling its <see cref="IWindowsServer.Run"/> method,
        /// and waits until the server is actually started. A maximum time of 20 seconds is
        /// used for waiting.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// If the <see cref="Server"/> cannot be started within 20 seconds.
        /// </exception>
        void StartService() {
            // The system log is assigned before the server thread starts, so the server can write
            // to the event log from the start.
            server.SystemLog = new ServiceEventLog(EventLog);

            serverThread = new Thread(Run);
            serverThread.Start();

            // wait for the server to start or abort
            var runtimeState = server.RuntimeState;
            // Active is set before the repository connects, so the wait is for Running. Aborted is
            // part of the condition so a server that fails early ends the wait at once instead of
            // after the full 20 seconds.
            runtimeState.WaitForCondition(
                ServiceStartTime,
                serverState => serverState.Status == ServerStatus.Running || serverState.Aborted);

            // Checked again after the wait, because the wait ends on abort or timeout as well as
            // on success.
            if (runtimeState.Active == false || runtimeState.Status != ServerStatus.Running) {
                // Throwing from OnStart makes Windows report the start as failed.
                throw new InvalidOperationException("Starting server failed");
            }
            EventLog.WriteEntry("Server started.", EventLogEntryType.Information);
        }

        /// <summary>
        /// Runs the serverprocess.
        /// </summary>
        protected void Run() {
            // Run blocks until the server stops, and the server is disposed on this thread only
            // after Run returns.
            server.Run();
            server.Dispose();
        }

        /// <summary>
        /// Stops the server process.
        /// </summary>
        /// <param name="shutdownMessage">
        /// The reason the service gets stopped. Will be passed on to the <see cref="Server"/>.
        /// </param>
        void StopService(string shutdownMessage) {
            // Shutdown only asks the server to stop; the wait below is what confirms it.
            server.Shutdown(shutdownMessage);

            // wait some time for the thread to stop, if shutdown does not work, abort the thread 
            // after 20 seconds
            if (!server.RuntimeState.WaitForCondition(
                    TimeSpan.FromSeconds(20), 
                    serverState => serverState.Aborted)) {
                // Aborting is the fallback when Aborted is not set within 20 seconds, and Dispose
                // in Run may then never be reached.
                serverThread.Abort();
                serverThread = null;

                // give the aborted thread time to terminate, will only be reached
                // on abort of thread, not on close
                Thread.Sleep(1000);
            }
            // This entry is written whether the server stopped by itself or its thread was
            // aborted.
            EventLog.WriteEntry("Server stopped.", EventLogEntryType.Information);
        }
        #endregion
    }
}
