/*
 * Exercises the network library's standalone parts: a settings file that configures a server,
 * KeyValueList XML round trips and formatting, packet XML and the server's schema, string
 * encryption, the periodic worker thread and the performance table. It ends with server-side
 * exceptions crossing to the client.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Security;
using SoldeNex.Net.Core.Threading;
using Xunit;

namespace Enterprise.Tests.NetCore
{
    public class MiscTests
    {
        [Fact]
        public void SettingsFileConfiguresServer()
        {
            string file = Path.GetTempFileName();
            try
            {
                int port = NetFixture.FreePort();
                var settings = new Settings { ["address"] = "127.0.0.1", ["Port"] = port.ToString(), ["sessionTimeout"] = "60" };
                settings.Save(file);
                // The file text is lowercased first, so the check ignores how the key's case is
                // stored.
                Assert.Contains("<port value=", File.ReadAllText(file).ToLowerInvariant());
                using (var server = new ServerSocket(Settings.Load(file)))
                using (var client = new ClientSocket("127.0.0.1", port))
                {
                    server.Authenticate += (o, e) => { };
                    server.Start();
                    client.Login("u", "p");
                    // The sessionTimeout value "60" reaches the client as 60 seconds.
                    Assert.Equal(TimeSpan.FromSeconds(60), client.SessionTimeout);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void KeyValueListRoundTripsAndFormats()
        {
            // Mixes strings, numbers, null, a date, a time span, bytes and a nested list to cover
            // each value kind in the round trip.
            var list = new KeyValueList { { "s", "text" }, { "n", 5 }, { "nil", null }, { "d", new DateTime(2020, 1, 2, 3, 4, 5) },
                { "t", TimeSpan.FromMinutes(90) }, { "b", new byte[] { 1, 2, 3 } }, { "sub", new KeyValueList { { "x", 1 } } } };
            var serializer = new XmlSerializer(typeof(KeyValueList));
            var writer = new StringWriter();
            serializer.Serialize(writer, list);
            var back = (KeyValueList)serializer.Deserialize(new StringReader(writer.ToString()));

            // Equals compares contents, so the deserialized copy must match field for field.
            Assert.True(list.Equals(back));
            Assert.Equal(1, ((KeyValueList)back["sub"]).GetValue<int>("x"));
            // {n:000} pads 5 to "005", and an unknown key becomes empty.
            Assert.Equal("005-text-", back.Format("{n:000}-{s}-{missing}"));
            // A substituted value is not expanded again, so "{s}" inside it stays literal.
            Assert.Equal("a{s}", new KeyValueList { { "s", "a{s}" } }.Format("{s}"));
            // A missing key returns the given default.
            Assert.Equal(7, back.GetValue("missing", 7));
            back.Sort();
            // After sorting by key, "b" comes first among b, d, n, nil, s, sub and t.
            Assert.Equal("b", back[0].Key);
        }

        [Fact]
        public void PacketXmlAndSchema()
        {
            string xml = new EchoRequest { Id = 3, Text = "a<b" }.ToXml();
            // Properties become attributes, and "<" is escaped as &lt;.
            Assert.Equal("<EchoRequest Id=\"3\" Text=\"a&lt;b\" />", xml);
            var back = (EchoRequest)Packet.FromXml(typeof(EchoRequest), xml);
            Assert.Equal(3, back.Id);
            Assert.Equal("a<b", back.Text);

            using (var f = new NetFixture())
            {
                // The server publishes an XML schema with an element for each registered packet.
                var schema = System.Xml.Schema.XmlSchema.Read(new StringReader(f.Server.XmlSchema), null);
                Assert.Contains(schema.Items.Cast<object>(), i => (i as System.Xml.Schema.XmlSchemaElement)?.Name == "EchoRequest");
            }
        }

        [Fact]
        public void SecureStringRoundTrip()
        {
            string cipher = SecureString.Encrypt("gr\u00fc\u00dfe", "pass", "salt", "SHA1", 2, "@1B2c3D4e5F6g7H8", 256);
            Assert.NotEqual("gr\u00fc\u00dfe", cipher);
            // Decrypt needs the same password, salt, hash name, iteration count, vector and key
            // size as Encrypt.
            Assert.Equal("gr\u00fc\u00dfe", SecureString.Decrypt(cipher, "pass", "salt", "SHA1", 2, "@1B2c3D4e5F6g7H8", 256));
        }

        [Fact]
        public void WorkerThreadRunsPeriodicallyUntilStopped()
        {
            int count = 0;
            // The callback runs on another thread, hence Interlocked; both the interval and
            // MinimumTime are 20 ms.
            var worker = new WorkerThread((o, e) => Interlocked.Increment(ref count), TimeSpan.FromMilliseconds(20)) { MinimumTime = TimeSpan.FromMilliseconds(20) };
            worker.Start();
            // A second Start on a running worker throws.
            Assert.Throws<WorkerThreadException>(() => worker.Start());
            // Waits up to 3000 ms for at least three runs.
            Assert.True(SpinWait.SpinUntil(() => count >= 3, 3000));
            worker.Stop();
            int stopped = count;
            Thread.Sleep(100);
            // No run happens in the 100 ms after Stop.
            Assert.Equal(stopped, count);
            Assert.Throws<WorkerThreadException>(() => worker.Stop());
        }

        [Fact]
        public void PerformanceTable()
        {
            // Performance is static, so a unique key keeps other tests' entries from mixing in.
            string key = "Test." + Guid.NewGuid().ToString("N");
            Performance.Add(key, TimeSpan.FromMilliseconds(10));
            Performance.Add(key, TimeSpan.FromMilliseconds(30));
            Assert.Equal(2, Performance.Get(key).Count);
            // The average of 10 and 30 ms is 20 ms.
            Assert.Equal(TimeSpan.FromMilliseconds(20), Performance.Get(key).TimePerCall);
            Assert.Equal(2, Performance.GetLastHour(key).Count);
            var writer = new StringWriter();
            Performance.Log(writer, key, PerformanceOptions.LastHour);
            // Total 40 ms over two calls, with the fixed-width layout the log writes.
            Assert.Equal(key + ": 2 calls in   0.00:00:00.040 seconds ( 0.020 per call)", writer.ToString().Trim());
            writer = new StringWriter();
            Performance.LogAll(writer);
            Assert.Contains(key, writer.ToString());
        }

        [Fact]
        public void ServerExceptionsReachTheClient()
        {
            using (var f = new NetFixture(s =>
            {
                s.Register(typeof(SwitchRequest), (c, session, p) => { throw new InvalidOperationException("boom"); });
                s.Register(typeof(CountRequestUnregistered), (c, session, p) => { throw new LoginException(LoginStatus.AccessDenied, "no"); });
            }))
            using (var c = f.Client())
            {
                c.Login("u", "p");
                // The client rethrows the server's exception type and message, wrapping a
                // ServerException that carries the server-side type, message and stack.
                var e = Assert.Throws<InvalidOperationException>(() => c.Send(new SwitchRequest()));
                Assert.Equal("boom", e.Message);
                Assert.IsType<ServerException>(e.InnerException);
                Assert.StartsWith("System.InvalidOperationException, ", e.InnerException.Message);
                Assert.EndsWith(": boom", e.InnerException.Message);
                // The handler lambda is defined in this class, so its name shows in the server
                // stack.
                Assert.Contains("MiscTests", e.InnerException.StackTrace);

                // A LoginException keeps its status.
                Assert.Equal(LoginStatus.AccessDenied, Assert.Throws<LoginException>(() => c.Send(new CountRequestUnregistered())).Status);
                f.Server.Unregister(typeof(CountRequestUnregistered));
                var unknown = Assert.Throws<ServerException>(() => c.Send(new CountRequestUnregistered()));
                // Once the type is unregistered, the client gets a generic ServerException
                // instead.
                Assert.Contains("is not registered", unknown.Message);
            }
        }
    }

    /// <summary>
    /// A request type with no default handler, used only to register and unregister one in the
    /// exception test.
    /// </summary>
    public class CountRequestUnregistered : SoldeNex.Net.Core.Packets.Request
    {
    }
}
