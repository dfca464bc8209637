/*
 * Tests edge cases of the networking core: sessions that survive logout, re-login and reconnection
 * from another client, a file log whose deletions keep being cancelled, and the size limits of the
 * binary compressor and the string log. NetFixture supplies a server and its clients. The file log
 * test runs on a task with a timeout, so a log stuck retrying a delete fails the test instead of
 * blocking it.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Compression;
using SoldeNex.Net.Core.Log;
using SoldeNex.Net.Core.Packets;
using Xunit;

namespace Enterprise.Tests.NetCore
{
    public class FaultTests
    {
        [Fact]
        public void SessionsStayKnownAcrossLogoutLoginAndExplicitReconnect()
        {
            using (var f = new NetFixture())
            using (var c = f.Client())
            {
                int errors = 0;
                // Counts Error events so that an ordinary Close can be shown to raise none.
                c.Error += (o, e) => errors++;
                c.Login("user", "secret");
                Assert.Equal(LogoutStatus.Success, ((LogoutResponse)c.Send(new LogoutRequest())).Status);
                c.Login("user", "secret");   // same connection: a new session
                string id = c.SessionId;
                Assert.NotNull(f.Server.SessionHandler[id]);
                // The logged-out session is gone, and only the new one is held.
                Assert.Equal(1, f.Server.SessionHandler.Count);
                c.Close();
                // Gives the server time to process the close before the error count is checked.
                Thread.Sleep(200);
                Assert.Equal(0, errors);      // a normal Close raises no Error

                using (var other = f.Client())
                {
                    // A different connection takes over the session by its id and keeps its login.
                    Assert.True(other.Reconnect(id));
                    Assert.Equal(id, other.SessionId);
                    Assert.Equal(3, other.MultiSend(new CountRequest { Count = 3 }).Length);  // needs the authenticated session
                    // An unknown id is refused with false rather than an exception.
                    Assert.False(other.Reconnect("unknown"));
                }
            }
        }

        [Fact]
        public void CancelledDeleteDoesNotHangTheLog()
        {
            string dir = Path.Combine(Path.GetTempPath(), "netcore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                int asked = 0;
                // The limits are 100 characters per file and one file at most, so every
                // 100-character message forces a rollover and a delete request.
                var log = new FileLog(Path.Combine(dir, "k_{0:yyyy}.log")) { LimitSizePerFile = 100, LimitNumberOfFiles = 1 };
                log.FileDeleting += (o, e) => e.CancelDelete = ++asked < 50;   // keeps a faulty loop finite
                var task = Task.Run(() =>
                {
                    for (int i = 0; i < 5; i++)
                        log.Info(new string('k', 100));
                    log.Dispose();
                });
                // Five seconds covers five writes, so a timeout means the log hung while retrying.
                Assert.True(task.Wait(5000));
                // Each refused delete is asked about a few times at most, not retried in a loop.
                Assert.InRange(asked, 1, 10);
                // Every delete was cancelled, so all five files remain.
                Assert.Equal(5, Directory.GetFiles(dir).Length);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void LimitsAtTheirEdges()
        {
            // The largest string length the compressor accepts.
            var compressor = new BinaryCompressor(256);
            byte[] raw = System.Text.Encoding.UTF8.GetBytes("<a>" + new string('y', 256) + "</a>");
            // A run of exactly 256 characters round-trips at this limit.
            Assert.Equal(raw, new BinaryDecompressor().Decompress(compressor.Compress(raw)));

            // An entry longer than the whole string log is kept, cut to the limit.
            var log = new StringLog(10, 150);
            log.Warn("short");
            log.Warn(new string('z', 200));
            // The short entry is dropped to make room, leaving the cut long entry as the only
            // line.
            Assert.Single(log.GetLogLines(0));
            Assert.True(log.Length <= 150);
            Assert.Contains("zzz", log.Text);
        }
    }
}
