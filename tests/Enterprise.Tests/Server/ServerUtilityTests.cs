/*
 * Exercises the server utilities through their public API: configuration loading and saving beside
 * an executable, string pattern matching, size parsing, splitting and formatting, a retrying
 * action executor, a crash-log writer for unhandled exceptions, and the command-line switch
 * parser. The file-based tests each work in their own GUID-named temp directory.
 */
using System;
using System.Collections;
using System.IO;
using SoldeNex.Server;
using Xunit;

namespace Enterprise.Tests.Server
{
    public class ServerUtilityTests
    {
        [Fact]
        public void ServerConfigurationLoadsAndSaves()
        {
            string directory = Path.Combine(Path.GetTempPath(), "config-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            string exe = Path.Combine(directory, "app.exe");
            File.WriteAllText(exe, "");
            // The settings go in the executable path plus ".config", and Load is given the
            // executable path.
            File.WriteAllText(exe + ".config", "<configuration><appSettings><add key='PrimarySrsServer' value='127.0.0.1:18110'/></appSettings></configuration>");

            var configuration = ServerConfiguration.Load(exe);
            // Only PrimarySrsServer is set here, so the list has one entry; after BackupSrsServer
            // is saved, the reload lists primary then backup.
            Assert.Equal(new[] { "127.0.0.1:18110" }, configuration.SystemRepositoryServers);
            Assert.Null(configuration.WindowsServiceName);
            configuration.WindowsServiceName = "Example";
            configuration.BackupSrsServer = "127.0.0.1:18111";
            configuration.Save();

            var reloaded = ServerConfiguration.Load(exe);
            // The indexer reads the saved setting by its key name.
            Assert.Equal("Example", reloaded["WindowsServiceName"]);
            Assert.Equal(new[] { "127.0.0.1:18110", "127.0.0.1:18111" }, reloaded.SystemRepositoryServers);
            Directory.Delete(directory, true);
        }

        [Fact]
        public void StringHelperMatchesPatternsAndReadsSizes()
        {
            // "?" stands for exactly one character, so "server1.log" fails with one digit; "*"
            // spans any run, slashes included; case matters unless the third argument is true.
            Assert.True(StringHelper.EqualsPattern("server01.log", "server??.log"));
            Assert.True(StringHelper.EqualsPattern("a/b/c.txt", "a*c.*"));
            Assert.False(StringHelper.EqualsPattern("server1.log", "server??.log"));
            Assert.True(StringHelper.EqualsPattern("ABC", "a*", true));
            Assert.False(StringHelper.EqualsPattern("ABC", "a*"));

            // The K, M and G suffixes, in either case, scale by powers of 1024, and fractions
            // work: 1.5 × 1024 = 1536. A bare suffix or a non-number gives 0.
            Assert.Equal(1536L, StringHelper.ToInt64("1.5K"));
            Assert.Equal(10L * 1024 * 1024, StringHelper.ToInt64("10M"));
            Assert.Equal(2L * 1024 * 1024 * 1024, StringHelper.ToInt64("2g"));
            Assert.Equal(0L, StringHelper.ToInt64("K"));
            Assert.Equal(0L, StringHelper.ToInt64("ten"));

            // The quotes group "a b" into one token and are dropped; the trailing space yields a
            // final empty token.
            Assert.Equal(new[] { "show", "a b", "" }, StringHelper.Split("show \"a b\" ", ' '));
            var data = new SortedList { { "n", 7 }, { "s", "x" } };
            // "{n:000}" applies a format string, so 7 becomes 007, and an unknown key becomes
            // empty. The next call shows that the second list is searched and that substituted
            // text is not expanded again.
            Assert.Equal("007-x-", StringHelper.FormatPlus("{n:000}-{s}-{missing}", data, null));
            Assert.Equal("a{s}", StringHelper.FormatPlus("{s}", null, new SortedList { { "s", "a{s}" } }));
            // With 1 d 2 h 1 min 59 s, the seconds are dropped rather than rounded, 1 takes the
            // singular, and "and" joins the last part.
            Assert.Equal("1 day, 2 hours and 1 minute", StringHelper.FormatTimeSpan(new TimeSpan(1, 2, 1, 59)));
        }

        [Fact]
        public void ActionExecutorRetriesUntilSuccessOrMaxTries()
        {
            int calls = 0;
            // The attempt number starts at 0 and counts the earlier calls. Attempts 0 and 1 throw
            // and 2 succeeds, so no exception escapes.
            new ActionExecutor { MaxTries = 3 }.Execute(attempt =>
            {
                Assert.Equal(calls++, attempt);
                if (attempt < 2) throw new IOException("try " + attempt);
            });
            Assert.Equal(3, calls);

            calls = 0;
            // When both tries fail, the last attempt's exception ("try 1") is rethrown.
            var error = Assert.Throws<IOException>(() => new ActionExecutor { MaxTries = 2, RetryWaitingTime = TimeSpan.FromMilliseconds(10) }
                .Execute(attempt => { calls++; throw new IOException("try " + attempt); }));
            Assert.Equal("try 1", error.Message);
            Assert.Equal(2, calls);
            Assert.Throws<ArgumentException>(() => new ActionExecutor { MaxTries = 0 });
        }

        [Fact]
        public void UnhandledExceptionWritesACrashFile()
        {
            string directory = Path.Combine(Path.GetTempPath(), "crash-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            // The current directory is restored in finally, whatever the registration or the
            // handler set it to.
            string current = Environment.CurrentDirectory;
            var context = new TestContext(null, directory);
            try
            {
                UnhandledExceptionManager.Register(context.Context);
                // The handler is called directly with IsTerminating true, in place of a real
                // crash.
                context.Handler(null, new UnhandledExceptionEventArgs(new InvalidOperationException("crash for the test"), true));
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }

            // One exception-*.log file should appear, holding the terminating flag, the exception
            // type and its message.
            string[] files = Directory.GetFiles(directory, "exception-*.log");
            Assert.Single(files);
            string text = File.ReadAllText(files[0]);
            Assert.Contains("IsTerminating: True", text);
            Assert.Contains("System.InvalidOperationException: crash for the test", text);
            Directory.Delete(directory, true);
        }

        [Fact]
        public void ServerArgsParserTakesTheFirstKnownSwitch()
        {
            // "r", "-" and "-x" are not known switches and are skipped. "-r" is the first known
            // one, so it decides, and the later "-c" is ignored.
            var console = new ServerArgsParser(new[] { "r", "-", "-x", "-r", "-c" });
            Assert.True(console.ConsoleRunRequested && console.RunRequested);
            Assert.False(console.SetupRequested || console.DirectRunRequested);

            // A "/" prefix works and case is ignored.
            var direct = new ServerArgsParser(new[] { "/D" });
            Assert.True(direct.DirectRunRequested && direct.RunRequested);
            // "/setup" comes first, so it requests setup and no run.
            Assert.True(new ServerArgsParser(new[] { "/setup", "-d" }).SetupRequested);
            Assert.False(new ServerArgsParser(new[] { "/setup", "-d" }).RunRequested);

            var none = new ServerArgsParser(new string[0]);
            Assert.False(none.SetupRequested || none.RunRequested);
        }
    }
}
