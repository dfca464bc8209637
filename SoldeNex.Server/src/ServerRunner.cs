/*
 * Builds, starts and stops the listening socket server that serves client sessions, together with
 * its optional HTTP pages, its remote console and the console show-command extensions. Initialize
 * must come before Start: it stops any current server and creates a new one from the current
 * Address, Port, HTTP and timeout settings. Start begins listening and registers three
 * show-command extensions. Stop undoes these in reverse order, unregistering the extensions,
 * disposing the console server and stopping the socket before dropping the Server reference.
 * Console commands that arrive through the remote console are logged and passed to the command
 * executor.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Log;

namespace SoldeNex.Server
{
  ///-------------------------------------------------------------------------
  /// <summary>
  ///   Runnable server object for handling all client sessions.
  /// </summary>
  public class ServerRunner : IService
  {
    #region Constructor

    public ServerRunner(IWindowsServer windowsServer)
    {
      if (windowsServer == null)
      {
        throw new ArgumentNullException("windowsServer");
      }

      this.windowsServer = windowsServer;
    }

    #endregion


    #region Methods

    public void Initialize()
    {
      // Stopping first releases any earlier server and its console before a new one replaces it;
      // on a fresh instance this does nothing, because Server is still null.
      Stop();
      Server = CreateServer();
    }

    public void Start()
    {
      if (Server == null)
      {
        throw new InvalidOperationException("The instance is not initialized");
      }

      Server.Start();
      // Extensions are registered only after the socket has started; each Start adds a new set of
      // three to the list, and only Stop empties it.
      RegisterShowCommandExtensions();
    }

    public void Stop()
    {
      if (Server != null)
      {
        UnregisterShowCommandExtensions();
        // consoleServer is set whenever Server is, because CreateServer attaches the console
        // before returning.
        consoleServer.Dispose();
        Server.Stop();
        Server = null;
      }
    }

    private IServer CreateServer()
    {
      // Listens on Address, or on every local interface when it is not set. The HTTP flags and
      // timeout are read here, so changing them later has no effect until the next Initialize.
      ServerSocket server = new ServerSocket(Address ?? IPAddress.Any, Port) { Log = Log, HttpEnabled = HttpInterface, HttpDebugMode = HttpTestPages, SessionTimeout = SessionTimeout, ListenBackLog = 10 };
      Log.Info("Using SoldeNex.Net.Core library version {0}", server.Version);

      ConfigureHttp(server);
      AttachRemoteConsole(server);
      return server;
    }

    private void RegisterShowCommandExtensions()
    {
      showCommandExtensions.Add(new UptimeShowCommandExtension(windowsServer.RuntimeState));
      showCommandExtensions.Add(new EnvironmentShowCommandExtension());
      showCommandExtensions.Add(new SessionsShowCommandExtension(Server));

      showCommandExtensions.ForEach(delegate(IShowCommandExtension extension)
      {
        ConsoleCommandExecutor.ShowCommand.Register(extension);
      });
    }

    private void UnregisterShowCommandExtensions()
    {
      showCommandExtensions.ForEach(delegate(IShowCommandExtension extension)
      {
        ConsoleCommandExecutor.ShowCommand.Unregister(extension);
      });
      showCommandExtensions.Clear();
    }

    /// <summary>
    /// All HTTP setup is skipped unless HttpInterface was true when the server was created; an
    /// IOException while loading the icon resource is logged, and creation continues without a
    /// favicon.
    /// </summary>
    private void ConfigureHttp(ServerSocket serverSocket)
    {
      if (HttpInterface)
      {
        serverSocket.HtmlConfiguration.ProductName = windowsServer.DefaultServiceName;
        if (serverSocket.HtmlConfiguration.CopyrightText != null)
        {
          serverSocket.HtmlConfiguration.CopyrightText = serverSocket.HtmlConfiguration.CopyrightText.Replace("2007", "2009");
        }
        if (HttpIconResource != null)
        {
          try
          {
            Byte[] iconData = EmbeddedResource.Load(HttpIconResource);
            serverSocket.HtmlFiles.Add("favicon.ico", "image/x-icon", iconData);
          }
          catch (IOException ex)
          {
            Log.Error("Unable to load embedded resource '{0}'.", HttpIconResource);
            Log.Error("{0}", ex);
          }
        }
      }
    }

    private void AttachRemoteConsole(ServerSocket serverSocket)
    {
      consoleServer = new SoldeNex.Net.Console.ConsoleServer(serverSocket, windowsServer.RemoteLog);
      consoleServer.Execute += OnExecuteConsoleCommand;
    }

    /// <summary>
    /// Exceptions from a command are logged and swallowed, so a failing command does not propagate
    /// back into the console server that raised the event.
    /// </summary>
    void OnExecuteConsoleCommand(object sender, SoldeNex.Net.Console.ConsoleExecuteEventArgs e)
    {
      Log.Info("> {0}", e.Command);
      try
      {
        ConsoleCommandExecutor.Execute(e.Command, e.Session, e.Log);
      }
      catch (Exception ex)
      {
        Log.Error("{0}", ex);
      }
    }

    #endregion


    #region Properties

    public ILog Log
    {
      get { return log; }
      set { log = value ?? NullLog.Instance; }
    }

    /// <summary>
    /// The address the server listens on; every local interface unless set.
    /// </summary>
    public IPAddress Address { get; set; }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Gets or sets port number.
    /// </value>
    public int Port { get; set; }

    ///-------------------------------------------------------------------------
    /// <value>
    /// Gets or sets a value indicating whether http interface enabled.
    /// </value>
    public bool HttpInterface { get; set; }

    public bool HttpTestPages { get; set; }

    public String HttpIconResource { get; set; }

    public TimeSpan SessionTimeout { get; set; }

    public IServer Server { get; private set; }

    /// <summary>
    /// True from Initialize until Stop, whether or not Start has run.
    /// </summary>
    public bool IsAlive
    {
      get { return Server != null; }
    }

    #endregion

    private readonly IWindowsServer windowsServer;
    private ILog log = NullLog.Instance;
    private readonly List<IShowCommandExtension> showCommandExtensions = new List<IShowCommandExtension>();
    private SoldeNex.Net.Console.ConsoleServer consoleServer;
  }
}
