/*
 * Chooses how the process runs from its arguments. A leading --client sends one console command to
 * a running server; otherwise the server argument parser selects setup, a console run, a direct
 * run or the service host. Console and direct runs block in Run until the server stops and then
 * dispose it, and the console run turns Ctrl+C into a shutdown request. The client takes its host,
 * port and user defaults from the assembly configuration, lets options override them, and joins
 * all other arguments into the command.
 */
using System;
using System.Configuration.Install;
using System.Globalization;
using System.Reflection;
using System.ServiceProcess;
using SoldeNex.Net.Console;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Log;
using SoldeNex.Server;

namespace ExampleServer
{
  /// <summary>
  /// ExampleServer.exe /r        runs in this console with a console log until Ctrl+C
  /// ExampleServer.exe /d        runs directly, without a console log
  /// ExampleServer.exe /s        installs the Windows service (Windows only)
  /// ExampleServer.exe           runs as a service (start it with mono-service on Linux)
  /// ExampleServer.exe --client [--host H] [--port N] [--user U] --password P command...
  ///                             sends one command to the remote console and prints the answer
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      // --client is recognised only as the first argument.
      if (args.Length > 0 && args[0] == "--client")
      {
        return RunClient(args);
      }

      var server = new ExampleServer();
      UnhandledExceptionManager.Register(server.Context);

      var parser = new ServerArgsParser(args);
      if (parser.SetupRequested)
      {
        // Setup is refused with exit code 1 on Unix-like platforms.
        if (Environment.OSVersion.Platform == PlatformID.Unix)
        {
          Console.Error.WriteLine("Setting up a Windows service is not supported here; start the service with mono-service.");
          return 1;
        }
        ManagedInstallerClass.InstallHelper(new[] { Assembly.GetExecutingAssembly().Location });
      }
      else if (parser.ConsoleRunRequested)
      {
        server.ConsoleLog = new ConsoleLog();
        Console.CancelKeyPress += (sender, e) =>
          {
            // Cancelling the event keeps the process alive so that Run can return and Dispose can
            // run.
            e.Cancel = true;
            server.Shutdown("Ctrl+C");
          };
        server.Run();
        server.Dispose();
      }
      else if (parser.DirectRunRequested)
      {
        server.Run();
        server.Dispose();
      }
      else
      {
        var service = new ExampleService(server);
        server.Context.UpdateService(service);
        // Blocks until the service stops.
        ServiceBase.Run(service);
      }
      return 0;
    }

    private static int RunClient(string[] args)
    {
      var configuration = new AssemblyContext().Configuration;
      string host = configuration["ServerAddress"] ?? "127.0.0.1";
      int port = ExampleServer.ConfiguredPort(configuration);
      string user = configuration.SrsUserName;
      string password = null;
      string command = "";

      // Each option consumes the argument after it, and the others are joined with spaces. For
      // example, "--password p status now" gives the command "status now".
      for (int i = 1; i < args.Length; i++)
      {
        switch (args[i])
        {
          case "--host": host = args[++i]; break;
          case "--port": port = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
          case "--user": user = args[++i]; break;
          case "--password": password = args[++i]; break;
          default: command = command.Length == 0 ? args[i] : command + " " + args[i]; break;
        }
      }
      // Exit code 2 marks a usage error; 1 marks a failure while connecting or running the
      // command.
      if (password == null || command.Length == 0)
      {
        Console.Error.WriteLine("usage: ExampleServer.exe --client [--host H] [--port N] [--user U] --password P command...");
        return 2;
      }

      try
      {
        using (var client = new ClientSocket(host, port))
        {
          client.Register(typeof(ConsoleCommandResponse));
          client.Login(user, password);
          var response = (ConsoleCommandResponse)client.Send(new ConsoleCommandRequest(command));
          // The output is written as received, with no newline added.
          Console.Write(response.Output);
          client.Logout();
        }
        return 0;
      }
      catch (Exception ex)
      {
        Console.Error.WriteLine("{0}: {1}", ex.GetType().Name, ex.Message);
        return 1;
      }
    }
  }
}
