using System;
using System.Globalization;
using System.Net;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Packets;
using SoldeNex.Net.SRS;
using SoldeNex.Server;

namespace ExampleServer
{
  /// <summary>
  /// A concrete server on the SoldeNex.Server framework: it serves the remote console and the HTTP
  /// status pages on the port of its repository server object. Console users log in with their
  /// SRS user name and password.
  /// </summary>
  public class ExampleServer : WindowsServer
  {
    public const int FallbackPort = 19000;

    private ServerRunner runner;

    public override string DefaultServiceName
    {
      get { return "SoldeNexExample"; }
    }

    protected override void OnStartup()
    {
      var configuration = Context.Configuration;
      var serverObject = RepositoryConnection.ServerObject;

      serverObject.DefaultPort = ConfiguredPort(configuration);
      serverObject.IP = configuration["ServerAddress"] ?? IPAddress.Loopback.ToString();

      runner = new ServerRunner(this)
        {
          Log = Log,
          Address = IPAddress.Parse(serverObject.IP),
          Port = serverObject.Port,
          HttpInterface = true,
          HttpTestPages = true,
          SessionTimeout = TimeSpan.FromMinutes(5)
        };
      runner.Initialize();
      runner.Server.Authenticate += OnAuthenticate;
      runner.Start();

      // Changes of the server object (e.g. its "Log/..." settings) then reach the server.
      RepositoryConnection.RegisterForNotifications(configuration.SrsServerObject);
      Log.Info("Remote console and HTTP pages on {0}:{1}", serverObject.IP, serverObject.Port);
    }

    protected override void OnStarted()
    {
    }

    protected override void OnShutdown()
    {
      if (runner != null)
      {
        runner.Stop();
        runner = null;
      }
    }

    public static int ConfiguredPort(IServerConfiguration configuration)
    {
      string port = configuration["DefaultPort"];
      return String.IsNullOrEmpty(port) ? FallbackPort : int.Parse(port, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A console login is accepted when the SRS accepts the same user name and password.
    /// </summary>
    private void OnAuthenticate(object sender, PacketEventArgs e)
    {
      var request = (LoginRequest)e.Packet;
      using (var client = new SRSClient(Context.Configuration.SystemRepositoryServers) { Log = Log })
      {
        try
        {
          client.Login(request.UserName, request.Password);
        }
        catch (SRSException ex)
        {
          throw new LoginException(LoginStatus.InvalidLogin, ex.Message);
        }
      }
    }
  }

  /// <summary>
  /// Hosts the example server as a service (under mono-service on Linux).
  /// </summary>
  public class ExampleService : WindowsService
  {
    public ExampleService(IWindowsServer server)
      : base(server)
    {
    }
  }
}
