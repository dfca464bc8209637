/*
 * Runs a loopback ServerSocket for network tests and builds ClientSocket instances aimed at it.
 * Port is set by a field initializer, so it exists before the constructor creates the server,
 * wires its handlers, runs the optional setup and starts it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Packets;

namespace Enterprise.Tests.NetCore
{
    public class EchoRequest : Request
    {
        [XmlAttribute] public string Text { get; set; }
    }

    public class EchoResponse : Response
    {
        [XmlAttribute] public string Text { get; set; }
    }

    public class CountRequest : MultiRequest
    {
        [XmlAttribute] public int Count { get; set; }
    }

    /// <summary>A server on a free loopback port that echoes, counts and rejects the user "bad".</summary>
    public sealed class NetFixture : IDisposable
    {
        public readonly int Port = FreePort();
        public readonly ServerSocket Server;

        public NetFixture() : this(null) { }

        public NetFixture(Action<ServerSocket> setup)
        {
            Server = new ServerSocket(IPAddress.Loopback, Port);
            Server.Authenticate += (o, e) =>
            {
                // Only the user name "bad" is refused, with InvalidLogin; other names pass this
                // handler without an exception.
                if (((LoginRequest)e.Packet).UserName == "bad")
                    throw new LoginException(LoginStatus.InvalidLogin, "rejected");
            };
            // Echo replies append "!", so "hi" comes back as "hi!".
            Server.Register(typeof(EchoRequest), false, (c, s, p) =>
                c.Send(new EchoResponse { Text = ((EchoRequest)p).Text + "!" }));
            Server.Register(typeof(CountRequest), (c, s, p) =>
            {
                var r = (CountRequest)p;
                // Count 3 sends "0", "1", "2", then MultiResponseDone ends the sequence; a Count
                // of zero or less sends only that marker.
                for (int i = 0; i < r.Count; i++)
                    c.Send(new EchoResponse { Text = i.ToString() });
                c.Send(new MultiResponseDone());
            });
            // Runs before Start, so handlers added here are ready before any client connects.
            setup?.Invoke(Server);
            Server.Start();
        }

        public ClientSocket Client(string primary = null, string backup = null)
        {
            var client = new ClientSocket(primary ?? "127.0.0.1:" + Port, backup, Port) { SocketTimeout = TimeSpan.FromSeconds(5) };
            client.Register(typeof(EchoResponse));
            return client;
        }

        public static int FreePort()
        {
            // Binding port 0 lets the operating system pick an unused port, which is read back
            // before the listener stops.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static string Echo(ClientSocket client, string text)
        {
            return ((EchoResponse)client.Send(new EchoRequest { Text = text })).Text;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
