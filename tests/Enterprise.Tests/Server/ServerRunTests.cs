/*
 * End-to-end tests that each start their own ServerHarness, with its own repository, server and
 * temporary directory. They check the status and version reported in the server object, remote
 * console commands and the console log, and the HTTP status page. They also check that logging
 * settings written to the server object reach the server's remote and file logs.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using SoldeNex.Net.Console;
using SoldeNex.Net.Core.Log;
using SoldeNex.Server;
using Xunit;

namespace Enterprise.Tests.Server
{
    public class ServerRunTests
    {
        [Fact]
        public void ServerReportsStartingRunningStoppedInItsServerObject()
        {
            // A using block is not used here because the finally block must read the repository
            // after shutdown and before Dispose stops it.
            var harness = new ServerHarness();
            try
            {
                Assert.Equal("Starting", harness.Server.StatusAtStartup);
                Assert.Equal("Running", harness.Server.StatusAtStarted);
                Assert.True(harness.Server.RuntimeState.Active);
            }
            finally
            {
                harness.Server.Shutdown("test");
                // Aborted becomes true once the server has left its run loop, so the "Stopped"
                // status should already be written.
                Assert.True(harness.Server.RuntimeState.WaitForCondition(TimeSpan.FromSeconds(30), s => s.Aborted));
                using (var client = new SoldeNex.Net.SRS.SRSClient("127.0.0.1:" + harness.Srs.Port))
                {
                    client.Login("admin", "secret");
                    var serverObject = client.Get(TestServer.ObjectPath);
                    Assert.Equal("Stopped", serverObject["Server/Status"]);
                    // This is the FileVersion that TestContext returns.
                    Assert.Equal("1.2.3.4", serverObject["Server/Version"]);
                }
                harness.Dispose();
            }
        }

        [Fact]
        public void ConsoleCommandRunsOverTheRemoteConsole()
        {
            using (var harness = new ServerHarness())
            {
                Assert.Equal("Remote log level: Debug\n", harness.Console("debug on"));
                Assert.Equal(LogLevel.Debug, harness.Server.RemoteLog.Level);
                Assert.Contains("Unknown log level 'loud'", harness.Console("debug loud"));
                Assert.Equal("ERROR: Unknown command 'frobnicate'. Type 'help' for a list of commands.\n", harness.Console("frobnicate"));
                // "DEBUG" finds the help for "debug", so help lookup ignores case.
                Assert.Contains("debug [on|off|<level>]", harness.Console("help DEBUG"));
                Assert.Throws<SoldeNex.Net.Core.LoginException>(() => harness.Console("debug", "wrong"));

                var log = harness.Send<ConsoleLogResponse>(new ConsoleLogRequest(0));
                Assert.Contains(log.Lines, line => line.EndsWith("> debug on"));
                // A start 1000 lines past the end gives no lines; the ?? accepts either a null or
                // an empty array.
                Assert.Empty(harness.Send<ConsoleLogResponse>(new ConsoleLogRequest(log.NextLine + 1000)).Lines ?? new string[0]);
            }
        }

        [Fact]
        public void ShowWritesEveryExtensionOnceAlsoAfterReinitialize()
        {
            using (var harness = new ServerHarness())
            {
                string output = harness.Console("show");
                // The all-zero uptime assumes "show" runs within a minute of startup.
                Assert.Contains("Server Uptime    : 0 days, 0 hours and 0 minutes", output);
                Assert.Contains("Machine Name     : " + Environment.MachineName, output);
                // The console connection sending "show" is itself the one session.
                Assert.Contains("Current Sessions : 1", output);

                // The runner is initialized and started a second time while the server is running.
                harness.Server.StartRunner();
                output = harness.Console("show environment");
                // IndexOf equals LastIndexOf only when the text appears at most once (both are -1
                // if it is absent).
                Assert.Equal(output.IndexOf("Server Uptime"), output.LastIndexOf("Server Uptime"));
                Assert.Equal(output.IndexOf("Current Sessions"), output.LastIndexOf("Current Sessions"));
            }
        }

        [Fact]
        public void HttpStatusPageAnswers()
        {
            using (var harness = new ServerHarness(true))
            {
                // The runner's HTTP interface uses the same port as the remote console.
                var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + harness.Server.Port + "/");
                request.Timeout = 10000;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    Assert.Contains("TestServer", reader.ReadToEnd());
                }
            }
        }

        [Fact]
        public void LoggingSettingsOfTheServerObjectReachTheFileLog()
        {
            using (var harness = new ServerHarness())
            {
                string logFile = Path.Combine(harness.Directory, "server.log");
                using (var client = harness.Client())
                {
                    var serverObject = client.Get(TestServer.ObjectPath);
                    // These keys change the server object in the repository; the server reads them
                    // through its notification registration.
                    serverObject["Log/File Level"] = "Info";
                    serverObject["Log/File Name"] = logFile;
                    serverObject["Log/Remote Level"] = "Warn";
                    Assert.True(client.Update(serverObject));
                }

                // The remote level changing to Warn is the first sign that the server has applied
                // the update.
                Assert.True(harness.Server.RuntimeState.WaitForCondition(TimeSpan.FromSeconds(20), s => harness.Server.RemoteLog.Level == LogLevel.Warn));
                // The remote level is set just before the file log joins the server's log.
                Assert.True(harness.Server.RuntimeState.WaitForCondition(TimeSpan.FromSeconds(10), s =>
                {
                    // A line is logged on every poll because lines written before the file log is
                    // attached never reach the file.
                    harness.Server.Log.Info("written to the file log");
                    return File.Exists(logFile) && ReadShared(logFile).Contains("written to the file log");
                }));
            }
        }

        private static string ReadShared(string file)
        {
            // ReadWrite and Delete sharing are needed because the server's file log still has the
            // file open for writing.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
