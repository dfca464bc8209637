/*
 * Starts a real server for tests and gives them ways to talk to it. ServerHarness makes a
 * temporary directory and starts a RepositoryServer on a free loopback port with one manager
 * account. It then writes a config file that points at that repository and runs a TestServer on a
 * background thread. The TestServer gets its IAssemblyContext from a TestContext proxy that
 * answers from fixed values. The harness waits until OnStarted has recorded the server object's
 * status. Tests then use Client, Console and Send, and Dispose stops the server before the
 * repository.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using SoldeNex.Net.Console;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Packets;
using SoldeNex.Net.SRS;
using SoldeNex.Server;
using SrsServer;
using Xunit;

namespace Enterprise.Tests.Server
{
    /// <summary>
    /// An IAssemblyContext with a given configuration and directory; it keeps the crash handler it is given.
    /// </summary>
    internal class TestContext : RealProxy
    {
        private readonly IServerConfiguration configuration;
        private readonly string directory;

        /// <summary>
        /// Every handler passed to add_UnhandledException is combined into this delegate; a remove
        /// call would fall to the default case and throw.
        /// </summary>
        public UnhandledExceptionEventHandler Handler;

        /// <summary>
        /// Passing the interface type makes the transparent proxy implement IAssemblyContext, so
        /// every member called on Context ends up in Invoke.
        /// </summary>
        public TestContext(IServerConfiguration configuration, string directory) : base(typeof(IAssemblyContext))
        {
            this.configuration = configuration;
            this.directory = directory;
        }

        public IAssemblyContext Context
        {
            get { return (IAssemblyContext)GetTransparentProxy(); }
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            object result = null;
            // Property and event accessors arrive under their generated names, such as
            // get_Configuration and add_UnhandledException; any member not listed throws
            // NotSupportedException rather than returning a default.
            switch (call.MethodName)
            {
                case "get_Configuration": result = configuration; break;
                case "get_FileVersion": result = "1.2.3.4"; break;
                case "get_ApplicationPath": result = directory; break;
                case "add_UnhandledException": Handler += (UnhandledExceptionEventHandler)call.Args[0]; break;
                // This changes the current directory for the whole test process, not only for this
                // server.
                case "ChangeDirectoryToApplicationPath": Environment.CurrentDirectory = directory; break;
                default: throw new NotSupportedException(call.MethodName);
            }
            // Void members return a null result; there are no out arguments, so the out-argument
            // count is 0.
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }

    /// <summary>
    /// A WindowsServer that serves the remote console and HTTP pages on a loopback port.
    /// </summary>
    internal class TestServer : WindowsServer
    {
        public const string ObjectPath = "Servers/Test";
        public readonly int Port = ServerHarness.FreePort();
        public ServerRunner Runner;
        public readonly bool Http;
        public string StatusAtStartup, StatusAtStarted;

        public TestServer(IAssemblyContext context, bool http)
        {
            Context = context;
            Http = http;
        }

        public override string DefaultServiceName
        {
            get { return "TestServer"; }
        }

        protected override void OnStartup()
        {
            // This is read before the runner starts; the status test expects "Starting" here.
            StatusAtStartup = RepositoryConnection.RepositoryClient.Get(ObjectPath)["Server/Status"];
            // The update interval is 300 ms; the logging test waits for repository changes to
            // reach the server with 20 and 10 second limits.
            RepositoryConnection.RepositoryClient.UpdateInterval = TimeSpan.FromMilliseconds(300);
            // Both HTTP settings follow the harness flag; the runner writes to the server's own
            // Log.
            Runner = new ServerRunner(this) { Log = Log, Address = IPAddress.Loopback, Port = Port, HttpInterface = Http, HttpTestPages = Http, SessionTimeout = TimeSpan.FromMinutes(1) };
            StartRunner();
            // Notifications for the server object are registered only after the runner has
            // started.
            RepositoryConnection.RegisterForNotifications(ObjectPath);
        }

        /// <summary>(Re)initializes and starts the runner; console logins need the password "secret".</summary>
        public void StartRunner()
        {
            Runner.Initialize();
            Runner.Server.Authenticate += (s, e) =>
            {
                // Only the password is checked, so any user name logs in with "secret".
                if (((LoginRequest)e.Packet).Password != "secret") throw new LoginException(LoginStatus.InvalidPassword, "wrong password");
            };
            Runner.Start();
        }

        protected override void OnStarted()
        {
            // The harness polls this field, so it must stay null until startup has finished.
            StatusAtStarted = RepositoryConnection.RepositoryClient.Get(ObjectPath)["Server/Status"];
        }

        protected override void OnShutdown()
        {
            Runner.Stop();
        }
    }

    /// <summary>
    /// The SRS stand-in and a TestServer against it, both on free loopback ports.
    /// </summary>
    internal sealed class ServerHarness : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format gives each harness its own directory name, so tests that run in
        /// parallel do not share files.
        /// </summary>
        public readonly string Directory = Path.Combine(Path.GetTempPath(), "server-test-" + Guid.NewGuid().ToString("N"));
        public readonly RepositoryServer Srs;
        public readonly TestServer Server;
        private readonly Thread thread;

        public ServerHarness(bool http = false)
        {
            System.IO.Directory.CreateDirectory(Directory);
            // The repository writes its logs to the "srs" subdirectory of the harness directory.
            Srs = new RepositoryServer(FreePort()) { LogDirectory = Path.Combine(Directory, "srs") };
            Srs.AddUser("admin", "secret", AccessLevel.Manager);
            Srs.Start();

            // The same directory is both where the config file is written and the ApplicationPath
            // that the context reports.
            Server = new TestServer(new TestContext(Configuration(Directory, "127.0.0.1:" + Srs.Port), Directory).Context, http);
            // Run blocks until shutdown, so it gets its own thread; IsBackground stops a hung
            // server from keeping the test process alive.
            thread = new Thread(Server.Run) { IsBackground = true };
            thread.Start();
            // Waits up to 90 s for either a recorded started status or an aborted run; if the run
            // aborted, the next assert fails and shows the status.
            Assert.True(Server.RuntimeState.WaitForCondition(TimeSpan.FromSeconds(90), s => Server.StatusAtStarted != null || s.Aborted));
            Assert.Equal(ServerStatus.Running, Server.RuntimeState.Status);
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick an unused port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The listener is closed before the port is returned, so another socket could take the
            // port before the caller binds it.
            listener.Stop();
            return port;
        }

        /// <summary>The app.config a server reads, with the SRS password stored hashed.</summary>
        public static ServerConfiguration Configuration(string directory, string srs)
        {
            string file = Path.Combine(directory, "server.config");
            File.WriteAllText(file, "<configuration><appSettings>" +
                "<add key='PrimarySrsServer' value='" + srs + "'/><add key='SrsUserName' value='admin'/>" +
                "<add key='SrsPassword' value='CUM+GFM4UnC1FRFXHjXuyg=='/><add key='SrsServerObject' value='" + TestServer.ObjectPath + "'/>" +
                "</appSettings></configuration>");
            // A mapped exe configuration reads this file instead of the test runner's own
            // app.config.
            return new ServerConfiguration(ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None));
        }

        public SRSClient Client()
        {
            // The caller owns the client and must dispose it.
            var client = new SRSClient("127.0.0.1:" + Srs.Port);
            client.Login("admin", "secret");
            return client;
        }

        /// <summary>Logs in to the remote console, sends one command line and returns its output.</summary>
        public string Console(string command, string password = "secret")
        {
            return Send<ConsoleCommandResponse>(new ConsoleCommandRequest(command), password).Output;
        }

        public T Send<T>(Packet request, string password = "secret") where T : Packet
        {
            // Each call opens a new connection, logs in, sends one packet, logs out, and closes
            // the socket.
            using (var client = new ClientSocket("127.0.0.1", Server.Port))
            {
                // Registering T lets the socket decode the response packet; if a different packet
                // type comes back, the cast below throws.
                client.Register(typeof(T));
                // A password other than "secret" is rejected by the server's Authenticate handler
                // with a LoginException.
                client.Login("admin", password);
                var response = (T)client.Send(request);
                client.Logout();
                return response;
            }
        }

        /// <summary>Stops the server (waiting for its thread) and the SRS.</summary>
        public void Dispose()
        {
            Server.Shutdown("test");
            // The join is limited to 30 s, and disposal goes on even if the thread has not ended.
            thread.Join(TimeSpan.FromSeconds(30));
            Server.Dispose();
            // The repository is disposed last because the server reports its "Stopped" status to
            // it during shutdown.
            Srs.Dispose();
        }
    }
}
