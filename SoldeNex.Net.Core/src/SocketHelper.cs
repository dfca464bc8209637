using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace SoldeNex.Net.Core
{
    /// <summary>
    /// Resolves server names and connects a socket with a timeout.
    /// </summary>
    internal class SocketHelper
    {
        private readonly Socket socket;
        private Exception exception;

        /// <summary>
        /// The error of the last failed Connect, or null.
        /// </summary>
        public Exception Exception
        {
            get { return exception; }
        }

        public SocketHelper(Socket socket)
        {
            this.socket = socket;
        }

        /// <summary>
        /// Resolves "host" or "host:port" (IPv6 literals as "[addr]:port"); defaultPort applies
        /// when no port is given. Throws SocketException when the host cannot be resolved.
        /// </summary>
        public static IPEndPoint[] ResolveEndPoint(string server, int defaultPort)
        {
            string host = server.Trim();
            int port = defaultPort;
            IPAddress address;

            if (!IPAddress.TryParse(host, out address))
            {
                int colon = host.LastIndexOf(':');
                if (colon > 0 && (host.IndexOf(':') == colon || host[colon - 1] == ']'))
                {
                    port = int.Parse(host.Substring(colon + 1), NumberStyles.None, CultureInfo.InvariantCulture);
                    host = host.Substring(0, colon).Trim('[', ']');
                }
            }

            IPAddress[] addresses;
            if (IPAddress.TryParse(host, out address))
            {
                addresses = new IPAddress[] { address };
            }
            else
            {
                addresses = Dns.GetHostAddresses(host);
                if (addresses.Length == 0)
                    throw new SocketException((int)SocketError.HostNotFound);
            }

            IPEndPoint[] endPoints = new IPEndPoint[addresses.Length];
            for (int i = 0; i < addresses.Length; i++)
                endPoints[i] = new IPEndPoint(addresses[i], port);
            return endPoints;
        }

        /// <summary>
        /// Connects the socket, waiting at most timeout. Returns false and keeps the error in
        /// Exception when the connect failed or timed out.
        /// </summary>
        public bool Connect(IPEndPoint endPoint, TimeSpan timeout)
        {
            exception = null;
            try
            {
                IAsyncResult result = socket.BeginConnect(endPoint, null, null);
                if (!result.AsyncWaitHandle.WaitOne(timeout))
                {
                    socket.Close();
                    exception = new SocketException((int)SocketError.TimedOut);
                    return false;
                }
                socket.EndConnect(result);
                return socket.Connected;
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
        }

        /// <summary>
        /// Lets an IPv6 socket accept IPv4 connections too; IPv4 sockets are left as they are.
        /// </summary>
        public static void SetDualMode(Socket socket)
        {
            if (socket.AddressFamily == AddressFamily.InterNetworkV6)
                socket.DualMode = true;
        }
    }
}
