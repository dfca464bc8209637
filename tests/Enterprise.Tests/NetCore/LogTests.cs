/*
 * Covers each log sink of the networking core: rolling file logs with gzip archives, XML and HTML
 * files that stay valid when reopened, buffered file and console logs, string and merged logs,
 * event log entries and a log sent to the server. xUnit creates a new LogTests for each test, so
 * each test writes into its own temporary folder, made in the constructor and removed in Dispose.
 * Text sinks are expected to write the level, the calling method and the message separated by
 * tabs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using SoldeNex.Net.Core.Log;
using Xunit;

namespace Enterprise.Tests.NetCore
{
    public class LogTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps the folders of different test instances apart.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "netcore-" + Guid.NewGuid().ToString("N"));

        public LogTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        string[] Files(string pattern) => Directory.GetFiles(dir, pattern);

        [Fact]
        public void FileLogRollsOverAndArchivesOldFiles()
        {
            var reasons = new System.Collections.Generic.List<DeleteFileReason>();
            // The limits are 200 characters per file and three live files, so 20 messages of more
            // than 40 characters each roll over many times and the oldest files have to go.
            using (var log = new FileLog(Path.Combine(dir, "app_{0:yyyy-MM-dd}.log")) { LimitSizePerFile = 200, LimitNumberOfFiles = 3 })
            {
                // The archive is only constructed here; its effect shows below as .gz files.
                new FileLogGzipArchive(log);
                log.FileDeleting += (o, e) => reasons.Add(e.Reason);
                for (int i = 0; i < 20; i++)
                    log.Warn("message {0:00} {1}", i, new string('x', 40));
                // Debug is below the log's default level and must not appear.
                log.Debug("not written at Info level");
            }
            Assert.Equal(3, Files("app_*.log").Length);
            Assert.NotEmpty(Files("app_*.log.gz"));
            // Every deletion is due to the file count limit.
            Assert.All(reasons, r => Assert.Equal(DeleteFileReason.NumberOfFilesLimitReached, r));
            string all = string.Concat(Files("app_*.log").Select(File.ReadAllText));
            // The caller's full method name is recorded, and the last message survives in the live
            // files.
            Assert.Contains("WARN\tEnterprise.Tests.NetCore.LogTests.FileLogRollsOverAndArchivesOldFiles\tmessage 19", all);
            Assert.DoesNotContain("not written", all);
        }

        [Fact]
        public void XmlFileLogStaysWellFormedWhenReopened()
        {
            string file = Path.Combine(dir, "log.xml");
            // Opening the same file twice appends entries while keeping a single root element.
            for (int i = 0; i < 2; i++)
                using (var log = new XmlFileLog(file))
                    log.Error("entry <{0}> & more", i);
            var doc = new XmlDocument();
            doc.Load(file);
            var entries = doc.SelectNodes("/Log/LogEntry");
            Assert.Equal(2, entries.Count);
            // The stored attribute reads back unescaped.
            Assert.Equal("entry <1> & more", entries[1].Attributes["Message"].Value);
            Assert.Contains("XmlFileLogStaysWellFormedWhenReopened", entries[0].Attributes["Method"].Value);
        }

        [Fact]
        public void HtmlFileLogWritesTable()
        {
            string file = Path.Combine(dir, "log.html");
            for (int i = 0; i < 2; i++)
                using (var log = new HtmlFileLog(file))
                    log.Fatal("row <b>" + i + "</b>");
            string html = File.ReadAllText(file);
            // Reopening adds rows to the existing table instead of starting another one.
            Assert.Equal(1, html.Split(new[] { "<table>" }, StringSplitOptions.None).Length - 1);
            Assert.Contains("<tr class=\"fatal\">", html);
            // Message text is HTML-escaped.
            Assert.Contains("row &lt;b&gt;1&lt;/b&gt;", html);
            Assert.EndsWith("</html>", html.TrimEnd());
        }

        [Fact]
        public void BufferedLogsWriteEverythingBeforeDispose()
        {
            string file = Path.Combine(dir, "buffered.log");
            var console = new StringWriter();
            using (var log = new BufferedFileLog(file))
            using (var clog = new BufferedConsoleLog(console))
                for (int i = 0; i < 200; i++)
                {
                    log.Info("line {0}", i);
                    clog.Info("line {0}", i);
                }
            // Disposing flushes everything still buffered, so no line may be lost.
            Assert.Equal(200, File.ReadAllLines(file).Length);
            Assert.Equal(200, console.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length);
        }

        [Fact]
        public void ConsoleStringAndMergedLogs()
        {
            var console = new StringWriter();
            var text = new StringLog(3);
            string changed = null;
            text.TextChanged += (o, e) => changed = e.Text;
            // Level Warn on the merged log filters for both sinks, so the Info entry reaches
            // neither.
            var merged = new MergedLog(new ConsoleLog(console), text) { Level = LogLevel.Warn };
            merged.Info("dropped");
            for (int i = 0; i < 5; i++)
                merged.Error("error {0}", i);

            Assert.DoesNotContain("dropped", console.ToString());
            Assert.Contains("ERROR\tEnterprise.Tests.NetCore.LogTests.ConsoleStringAndMergedLogs\terror 4", console.ToString());
            // CurrentLine counts every entry written, 5 here, while the string log keeps only the
            // newest 3.
            Assert.Equal(5, text.CurrentLine);
            Assert.Equal(3, text.GetLogLines(0).Length);
            // Errors 0 to 4 were written and errors 0 and 1 were dropped, so the oldest kept line
            // is error 2.
            Assert.EndsWith("error 2", text.GetLogLines(0)[0]);
            Assert.EndsWith("error 4", changed);
            // GetLogLines takes an absolute line number: from 4 only error 4 is left, and from 0
            // it starts at the oldest kept line.
            Assert.Single(text.GetLogLines(4));
        }

        [Fact]
        public void EventLogWritesEntries()
        {
            // Mono writes event logs to files under this folder; without it the log is a null sink.
            string before = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
            using (var eventLog = new EventLog("Application", ".", "NetCoreTest"))
                new ServiceEventLog(eventLog).Warn("event {0}", "entry");
            // Restored so the setting does not leak into later tests.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", before);
            // The file layout below the folder is not fixed, so every file is searched.
            string all = string.Concat(Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(File.ReadAllText));
            Assert.Contains("event entry", all);
            Assert.Contains("EventLogWritesEntries", all);
        }

        [Fact]
        public void ServerLogSendsToServer()
        {
            var serverLog = new StringLog(100);
            using (var f = new NetFixture(s => s.Log = serverLog))
            using (var c = f.Client())
            {
                c.Login("user", "secret");
                new ServerLog(c).Warn("from the client");
                // The entry reaches the server asynchronously, so the test polls the server's log
                // for up to three seconds.
                Assert.True(SpinWait.SpinUntil(() => serverLog.Text.Contains("from the client"), 3000));
            }
        }
    }
}
