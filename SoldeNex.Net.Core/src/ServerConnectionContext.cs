/*
 * Owns one accepted client socket and what is received on it. Initialize creates and assigns the
 * session and starts an asynchronous receive. Each ClientReceive appends the bytes to an
 * XmlBuffer, re-arms the receive, and turns complete XML packets into processors that run outside
 * the lock. When no XML is found and HTTP is enabled, it tries to switch the connection into HTTP
 * mode. Send writes an encoded packet at once or, in HTTP mode, queues it for the HTTP response.
 * Most shared state is guarded by lock (this), under which Close also clears the socket and
 * session.
 */
namespace SoldeNex.Net.Core
{
    using System;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Net;
    using System.Globalization;
    using System.Text;
    using System.Net.Sockets;
    using System.Security.Permissions;
    using SoldeNex.Net.Core.Encoding;
    using SoldeNex.Net.Core.Log;
    using SoldeNex.Net.Core.Packets;
    using SoldeNex.Net.Core.Http;
    using SoldeNex.Net.Core.Xml;

    /// <summary>
    /// context points to this instance, so the members inherited from ServerConnection route back
    /// here. The same-named Server, Client, Log, LoginAttempts, HttpMode and PacketEncoding
    /// declared here hide the forwarding versions.
    /// </summary>
    public class ServerConnectionContext : ServerConnection
    {
        private ServerSocket server;
        private Socket client;
        /// <summary>
        /// Holds received bytes until complete XML documents, text lines or content can be taken
        /// from it. It also owns this connection's encoding instance.
        /// </summary>
        private XmlBuffer buffer;
        private ServerSession session;
        private int loginAttempts;
        private bool httpMode;
        private HttpProcessor httpProcessor;
        /// <summary>
        /// Packets sent while in HTTP mode; they are written out together once a request is done.
        /// </summary>
        private List<Packet> httpPackets;
        /// <summary>
        /// Keeps the disconnected warning in Send to one occurrence per connection.
        /// </summary>
        private bool warnDisconnectLogged;
        private bool disableAcknowledge;

        /// <summary>
        /// Receive buffer reused by every BeginReceive. Each chunk is appended to buffer before the
        /// next receive starts.
        /// </summary>
        private byte[] data = new byte[2048];
        /// <summary>
        /// Ids acknowledged by the client that IsAcknowledged has not consumed yet. Duplicates are
        /// kept.
        /// </summary>
        private List<int> acknowledgeIds = new List<int>();

        #region Constructors

        public ServerConnectionContext(ServerSocket server, Socket client)
        {
            // Set first so that the members inherited from ServerConnection resolve to this
            // instance.
            context = this;
            if (server == null)
                throw new ArgumentNullException("server");
            if (client == null)
                throw new ArgumentNullException("client");
            this.server = server;
            this.client = client;
            // Create gives this connection its own encoding instance (both shown encodings return
            // a new one), which keeps per-stream decoding state apart.
            this.buffer = new XmlBuffer(server.PacketEncoding.Create(ClientIPAddress));
        }

        #endregion

        #region Public properties

        public ServerSocket Server
        {
            get { return this.server; }
        }

        public Socket Client
        {
            get { return this.client; }
        }

        public ILog Log
        {
            get { return server.Log; }
        }

        public override ServerSession Session
        {
            get { return this.session; }
        }

        public sealed override IPAddress ClientIPAddress
        {
            get
            {
                // Returns IPAddress.None once the socket is closed or has no remote end point.
                return (client != null) && (client.RemoteEndPoint != null) ? ((IPEndPoint)client.RemoteEndPoint).Address : IPAddress.None;
            }
        }

        public int LoginAttempts
        {
            get { return this.loginAttempts; }
        }

        public bool HttpMode
        {
            get { return this.httpMode; }
        }

        public IPacketEncoding PacketEncoding
        {
            get { return this.buffer.PacketEncoding; }
        }

        public bool DisableAcknowledge
        {
            get { return this.disableAcknowledge; }
            set { this.disableAcknowledge = value; }
        }

        #endregion

        #region Public methods

        public void Initialize()
        {
            session = server.SessionHandler.Create();
            server.SessionHandler.Assign(session, this);
            // Starts the receive loop, which ClientReceive keeps going.
            this.client.BeginReceive(this.data, 0, this.data.Length, SocketFlags.None, new AsyncCallback(ClientReceive), null);
        }

        public void Close()
        {
            EndPoint endPoint;
            Socket closeClient;
            // Because the socket is taken and the fields are nulled under the lock, only one
            // caller gets a socket to shut down; later calls find null and do nothing. The session
            // is dropped here but not abandoned.
            lock (this)
            {
                closeClient = this.client;
                endPoint = ((closeClient == null) ? null : closeClient.RemoteEndPoint);
                this.client = null;
                this.session = null;
            }
            if (closeClient != null)
            {
                this.server.Log.Info("Connection {0} closing...", endPoint);
                // Errors from shutting down a broken socket are ignored, so the closing log line
                // is still written.
                try
                {
                    closeClient.Shutdown(SocketShutdown.Both);
                    closeClient.Close();
                }
                catch
                {
                }
                this.server.Log.Info("Connection {0} closed", endPoint);
            }
        }

        public override void Send(Packet packet)
        {
            if (packet == null)
                throw new ArgumentNullException("packet");
            // In HTTP mode nothing is written yet; ProcessHttp writes the queued packets as the
            // response.
            if (this.httpMode)
            {
                lock (this)
                    this.httpPackets.Add(packet);
                return;
            }
            string xml = packet.ToXml();
            // Packet types marked with DisableDebugAttribute are not logged. Error responses are
            // logged with their exception text instead of their XML.
            if (!DisableDebug(packet.GetType()))
            {
                ErrorResponse errorResponse = packet as ErrorResponse;
                if (errorResponse != null)
                    this.server.Log.Debug("[{0}]: <ErrorResponse Id=\"{1}\">\r\n<Exception>\r\n{2}\r\n</Exception></ErrorResponse>", (this.client != null) ? this.client.RemoteEndPoint : null, errorResponse.Id, errorResponse.Exception);
                else
                    this.server.Log.Debug("[{0}]: {1}", (this.client != null) ? this.client.RemoteEndPoint : null, xml);
            }
            // Encoding and writing share one lock, so concurrent senders cannot interleave. An
            // encoding with a running key index, such as the XOR one, needs its bytes on the wire
            // in the order it encoded them.
            lock (this)
            {
                byte[] encoded = this.buffer.PacketEncoding.Encode(xml);
                if ((this.client != null) && this.client.Connected)
                    this.client.Send(encoded);
                else if (!this.warnDisconnectLogged)
                {
                    this.warnDisconnectLogged = true;
                    this.server.Log.Warn("[{0}]: Unable to send {1} packet, Client disconnected", (this.client != null) ? this.client.RemoteEndPoint : null, packet.GetType());
                }
            }
        }

        internal void SetSession(ServerSession newSession)
        {
            this.session = newSession;
        }

        internal void IncreaseLoginAttempts()
        {
            this.loginAttempts++;
        }

        internal void AddAcknowledge(int id)
        {
            lock (this)
                this.acknowledgeIds.Add(id);
        }

        /// <summary>
        /// Removes one matching id and reports whether it was there, so each acknowledgement is
        /// consumed once.
        /// </summary>
        internal bool IsAcknowledged(int id)
        {
            lock (this)
                return this.acknowledgeIds.Remove(id);
        }

        #endregion

        #region Private methods

        private void ClientReceive(IAsyncResult ar)
        {
            try
            {
                int bytesReceived;
                // A null client means Close has already run; the completed receive is then
                // ignored.
                lock (this)
                {
                    if (this.client == null)
                        return;
                    bytesReceived = this.client.EndReceive(ar);
                }
                // Zero bytes means the remote side has shut down its end.
                if (bytesReceived <= 0)
                {
                    this.server.Log.Warn("Remote client closed the Socket. {0}", this.client.RemoteEndPoint);
                    Close();
                    return;
                }
                lock (this)
                    this.buffer.Append(this.data, 0, bytesReceived);
                // The receive is re-armed only after the chunk has been copied into buffer,
                // because the data array is reused. It is also re-armed before processing, so
                // reading continues while the processors run.
                this.client.BeginReceive(this.data, 0, this.data.Length, SocketFlags.None, new AsyncCallback(this.ClientReceive), null);
                List<PacketProcessor> processorList = new List<PacketProcessor>();
                lock (this)
                {
                    if (!this.httpMode) 
                    {
                        // HTTP detection is tried only when no XML document could be extracted,
                        // and only until HTTP mode is on. No code here switches the mode back.
                        if (!ProcessXml(processorList) && this.server.HttpEnabled)
                            DetectHttpMode();
                    }
                    if (this.httpMode)
                        ProcessHttp();
                }
                // Processors are skipped when there is no session. The session is checked again
                // afterwards because processing can close the connection and null it.
                if (this.session != null)
                {
                    this.session.BeforeProcessing();
                    this.session.RefreshLastAccess();
                    foreach (PacketProcessor processor in processorList)
                        processor.Process();
                    if (this.session != null)
                        this.session.AfterProcessing();
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException se)
            {
                // On a socket error, the session is detached from this connection before closing.
                // The remote address is read inside its own try because the socket may already be
                // unusable.
                string remote = "(unknown)";
                if (this.client != null)
                {
                    try
                    {
                        remote = this.client.RemoteEndPoint.ToString();
                    }
                    catch (SocketException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
                if (this.session != null)
                    this.session.SetConnection(null);
                this.session = null;
                this.server.Log.Error("[{0}]: {1}", remote, se.Message);
                this.server.Log.Debug("{0}", se);
                Close();
            }
            catch (Exception e)
            {
                this.server.Log.Error(e.Message);
                this.server.Log.Debug("{0}", e);
                if (this.session != null)
                    this.session.SetConnection(null);
                this.session = null;
                Close();
            }
        }

        /// <summary>
        /// Treats the first text line as an HTTP request line when it has one of seven known
        /// methods before its first space and a version starting with HTTP/ after its last space.
        /// Example: "GET /status HTTP/1.1" gives firstSpace 3, lastSpace 11, cmd GET and version
        /// HTTP/1.1.
        /// </summary>
        private void DetectHttpMode()
        {
            string[] textLines = buffer.ExtractTextLines();
            if ((textLines != null) && (textLines.Length >= 1))
            {
                string requestLine = textLines[0];
                int firstSpace = requestLine.IndexOf(' ');
                int lastSpace = requestLine.LastIndexOf(' ');
                if ((firstSpace > 0) && (lastSpace > 0) && (lastSpace > firstSpace))
                {
                    string cmd = requestLine.Substring(0, firstSpace).ToUpper(CultureInfo.InvariantCulture);
                    string httpVersion = requestLine.Substring(lastSpace + 1).ToUpper(CultureInfo.InvariantCulture);
                    if (httpVersion.StartsWith("HTTP/", StringComparison.Ordinal))
                    {
                        if ((cmd == "OPTIONS") || (cmd == "GET") || (cmd == "HEAD") || (cmd == "POST") || (cmd == "PUT") || (cmd == "DELETE") || (cmd == "TRACE"))
                        {
                            server.Log.Info("[{0}]: Detected HTTP header", client.RemoteEndPoint);
                            httpPackets = new List<Packet>();
                            httpMode = true;
                            httpProcessor = new HttpProcessor();
                            if (server.Log.Level == LogLevel.Debug)
                                server.Log.Debug("[{0}]: {1}", client.RemoteEndPoint, GenerateTextFromStringArray(textLines));
                            // The lines that proved HTTP mode are also the first input to the HTTP
                            // processor.
                            httpProcessor.Process(textLines);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lines ending in CR get LF, others get Environment.NewLine, and the last two characters
        /// of the result are then removed. Example: lines "A" plus CR and "B" plus CR become "A",
        /// CR, LF, "B".
        /// </summary>
        private static string GenerateTextFromStringArray(string[] lines)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string line in lines)
            {
                sb.Append(line);
                if (line.EndsWith("\r", StringComparison.Ordinal))
                    sb.Append("\n");
                else
                    sb.AppendLine();
            }
            if (sb.Length >= 2)
                sb.Remove(sb.Length - 2, 2);
            return sb.ToString();
        }

        private bool ProcessXml(ICollection<PacketProcessor> processorList)
        {
            string xml;
            bool extracted = false;
            // Takes every complete document in the buffer. The return value tells ClientReceive
            // whether any XML was found.
            while ((xml = buffer.ExtractXmlDocument()) != null)
            {
                extracted = true;
                PacketRegistration packetRegistration;
                Packet packet = server.CreatePacket(xml, out packetRegistration);
                // Unregistered packets are always logged; registered ones are logged unless their
                // type disables debug output.
                if ((packet == null) || !DisableDebug(packet.GetType()))
                    server.Log.Debug("[{0}]: {1}", client.RemoteEndPoint, xml);
                if (packet != null)
                {
                    Request packetRequest = packet as Request;
                    int packetId = (packetRequest == null) ? 0 : packetRequest.Id;
                    try
                    {
                        // A failed authentication check becomes an error processor, so the client
                        // gets an error response instead of the request being handled.
                        if (packetRegistration.RequiresAuthentication && !session.Authenticated)
                            throw new ServerException("Authenticated context required");
                        // Each processor gets its own ServerConnection carrying the request Id, so
                        // its responses are stamped with that Id.
                        processorList.Add(new PacketProcessor(packetRegistration, new ServerConnection(this, packetId), session, packet));
                    }
                    catch (Exception e)
                    {
                        processorList.Add(new PacketErrorProcessor(new ServerConnection(this, packetId), e));
                        server.Log.Warn(e.Message);
                        server.Log.Debug("{0}", e);
                    }
                }
                else
                {
                    // For an unregistered packet, the Id is taken from the raw text so the client
                    // can match the error. Example: in <Foo Id="17">, the digits start at pos + 5
                    // and end before the next quote, giving 17. A missing or non-numeric value
                    // gives 0.
                    int pos = xml.IndexOf(" Id=\"", StringComparison.Ordinal);
                    int id = 0;
                    if (pos > 0)
                    {
                        int pos2 = xml.IndexOf('"', pos + 5);
                        if (pos2 > 0)
                            if (!Int32.TryParse(xml.Substring(pos + 5, pos2 - pos - 5), out id))
                                id = 0;
                    }
                    processorList.Add(new PacketErrorProcessor(new ServerConnection(this, id), new ServerException(String.Format("Packet type '{0}' is not registered", XmlParseHelper.GetTagName(xml)))));
                }
            }
            return extracted;
        }

        private void ProcessHttp()
        {
            // Headers are read as text lines until the processor reaches the Content state. The
            // body may follow in the same call.
            if (httpProcessor.CurrentState != HttpProcessingState.Content)
            {
                string[] lines = buffer.ExtractTextLines();
                if (lines != null)
                {
                    httpProcessor.Process(lines);
                    if (server.Log.Level == LogLevel.Debug)
                    {
                        server.Log.Debug("[{0}]: {1}", client.RemoteEndPoint, GenerateTextFromStringArray(lines));
                        server.Log.Debug("[{0}]: HttpState={1}", client.RemoteEndPoint, httpProcessor.CurrentState);
                    }
                }
            }
            if (httpProcessor.CurrentState == HttpProcessingState.Content)
            {
                // Asks only for the amount still missing from the declared length, so content
                // split over several receives is accumulated.
                string content = buffer.ExtractContent(httpProcessor.ContentLength - httpProcessor.CurrentContentLength);
                httpProcessor.Process(content);
                server.Log.Debug("[{0}]: {1}", client.RemoteEndPoint, content);
                server.Log.Debug("[{0}]: HttpState={1}", client.RemoteEndPoint, httpProcessor.CurrentState);
            }
            if (httpProcessor.CurrentState == HttpProcessingState.Done)
            {
                // Unlike XML mode, the request is handled right here, inside the receive lock.
                httpProcessor.ProcessRequest(this, session);
                if (httpProcessor.ReceivedPacket != null)
                {
                    Packet packet = httpProcessor.ReceivedPacket;
                    PacketRegistration packetRegistration = server.GetPacketType(packet);
                    Request packetRequest = packet as Request;
                    int packetId = (packetRequest == null) ? 0 : packetRequest.Id;
                    try
                    {
                        if (packetRegistration.RequiresAuthentication && !session.Authenticated)
                            throw new ServerException("Authenticated context required");
                        // The registration's own callback gets the packet first. When that
                        // callback returns false, the server's general processing handles the
                        // packet.
                        if (!packetRegistration.DoCallback(new ServerConnection(this, packetId), session, packet))
                            server.ProcessPacket(new ServerConnection(this, packetId), session, packet);
                    }
                    catch (Exception e)
                    {
                        // In HTTP mode Send only queues packets, so the error becomes part of this
                        // response.
                        Send(new ErrorResponse(e));
                        server.Log.Warn(e.Message);
                        server.Log.Debug("{0}", e);
                    }
                    // Every response carries at least one packet; a Ping is added when handling
                    // queued none.
                    if (httpPackets.Count == 0)
                        httpPackets.Add(new Ping());
                    if (httpPackets.Count > 0)
                    {
                        httpProcessor.WritePackets(this, httpPackets);
                        httpPackets.Clear();
                    }
                }
                // Without keep-alive, the session is abandoned and the socket is closed after each
                // request.
                if (!httpProcessor.KeepAlive)
                {
                    session.SetConnection(null);
                    server.SessionHandler.Abandon(session);
                    session = null;
                    Close();
                }
            }
        }

        #endregion
    }
}
