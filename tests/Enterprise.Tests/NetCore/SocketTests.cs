/*
 * Covers the client socket's session life: login, echo and multi-response requests, ping, logout,
 * rejected and broken logins, resuming a session over a new connection, and failing over to a
 * backup server. Several checks wait with SpinWait because the server updates sessions and the
 * client notices dropped connections on other threads.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Packets;
using Xunit;

namespace Enterprise.Tests.NetCore
{
    public class SocketTests
    {
        [Fact]
        public void LoginRequestMultiPingLogout()
        {
            using (var f = new NetFixture())
            using (var c = f.Client())
            {
                c.Login("user", "secret");
                Assert.NotNull(c.SessionId);
                Assert.Equal("user", f.Server.SessionHandler[c.SessionId].UserName);
                Assert.Equal("hi!", NetFixture.Echo(c, "hi"));

                // Seventy responses arrive in order, texts "0" through "69".
                Packet[] all = c.MultiSend(new CountRequest { Count = 70 });
                Assert.Equal(Enumerable.Range(0, 70).Select(i => i.ToString()), all.Select(p => ((EchoResponse)p).Text));

                var session = f.Server.SessionHandler[c.SessionId];
                DateTime before = session.LastAccess;
                // The pause lets LastAccess visibly advance after the ping.
                Thread.Sleep(50);
                // A ping gets no response packet, so Send returns null.
                Assert.Null(c.Send(new Ping()));
                // The server updates LastAccess on its own thread, so the test polls for it.
                Assert.True(SpinWait.SpinUntil(() => session.LastAccess > before, 3000));

                string id = c.SessionId;
                c.Logout();
                Assert.Null(c.SessionId);
                // The session handler returns null for an id that no longer exists.
                Assert.Null(f.Server.SessionHandler[id]);
            }
        }

        [Fact]
        public void RejectedLoginCarriesStatus()
        {
            using (var f = new NetFixture())
            using (var c = f.Client())
            {
                var e = Assert.Throws<LoginException>(() => c.Login("bad", "x"));
                Assert.Equal(LoginStatus.InvalidLogin, e.Status);
            }

            // A server that closes the connection during the connect handshake leaves the client closed.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // A minimal server accepts one connection, reads the first data and shuts the socket
            // down mid-handshake.
            ThreadPool.QueueUserWorkItem(state =>
            {
                using (var accepted = listener.AcceptSocket())
                {
                    accepted.Receive(new byte[4096]);
                    accepted.Shutdown(SocketShutdown.Both);
                }
            });
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            using (var c = new ClientSocket("127.0.0.1:" + port, null, port))
            {
                Assert.Throws<ConnectionException>(() => c.Login("user", "secret"));
                // After the failed login the client reports itself closed.
                Assert.False(c.IsAlive);
            }
            listener.Stop();
        }

        [Fact]
        public void SessionResumesAfterDroppedConnection()
        {
            using (var f = new NetFixture())
            using (var c = f.Client())
            {
                int reconnected = 0;
                c.Reconnected += (o, e) => reconnected++;
                c.Login("user", "secret");
                string id = c.SessionId;
                // Closing the server side of the connection drops it while the session stays on
                // the server.
                f.Server.SessionHandler[id].Connection.Close();
                Assert.True(SpinWait.SpinUntil(() => !c.IsAlive, 3000));

                // The next send reconnects and resumes the same session instead of creating a new
                // one.
                Assert.Equal("again!", NetFixture.Echo(c, "again"));
                Assert.Equal(id, c.SessionId);
                Assert.Equal(1, reconnected);
                // Still one session, so resuming did not add a second.
                Assert.Equal(1, f.Server.SessionHandler.Count);
            }
        }

        [Fact]
        public void FailOverToBackup()
        {
            using (var backup = new NetFixture())
            {
                // The primary address is a free port with no listener, so the login lands on the
                // second address.
                using (var c = backup.Client("127.0.0.1:" + NetFixture.FreePort(), "127.0.0.1"))
                {
                    c.Login("user", "secret");
                    Assert.True(c.IsBackup);
                    Assert.Equal("b!", NetFixture.Echo(c, "b"));
                }

                // The primary goes down: the client moves to the backup, which does not know the
                // session, so it logs in again and raises FailOver.
                var primary = new NetFixture();
                using (var c = primary.Client(null, "127.0.0.1:" + backup.Port))
                {
                    bool failOver = false;
                    c.FailOver += (o, e) => failOver = true;
                    c.Login("user", "secret");
                    Assert.False(c.IsBackup);
                    // Stopping the primary while the client is logged in triggers the move to the
                    // backup.
                    primary.Dispose();
                    Assert.True(SpinWait.SpinUntil(() => !c.IsAlive, 3000));
                    Assert.Equal("x!", NetFixture.Echo(c, "x"));
                    Assert.True(c.IsBackup);
                    Assert.True(failOver);
                    // The backup holds a session for the client's new id, created by the fresh
                    // login.
                    Assert.NotNull(backup.Server.SessionHandler[c.SessionId]);
                }
            }
        }
    }
}
