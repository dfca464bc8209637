using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Xml.Serialization;
using SoldeNex.Net.Core.Encoding;
using SoldeNex.Net.Core.Log;
using SoldeNex.Net.Core.Packets;
using SoldeNex.Net.Core.Threading;
using SoldeNex.Net.Core.Xml;

namespace SoldeNex.Net.Core
{
    /// <summary>
    /// Implementation of Client using sockets
    /// </summary>
    public class ClientSocket : IClient, ILogger, IDisposable
    {
        private readonly object syncRoot = new object();
        private const string version = "1.0.6";
        private ILog log = NullLog.Instance;
        private bool throwExceptions = true;

        private string primaryServer;
        private string backupServer;
        private int defaultPort;

        private bool isBackup;

        private TimeSpan connectTimeout = TimeSpan.FromMilliseconds(2000.0);
        private TimeSpan socketTimeout = TimeSpan.FromMilliseconds(8000.0);
        /// <summary>
        /// Shared by the handshake receive and every asynchronous receive; this works only because
        /// a single receive is outstanding at any time.
        /// </summary>
        private readonly byte[] data = new byte[8192];
        private Socket server;
        private readonly Dictionary<string, ClientRegistration> packetTypes = new Dictionary<string, ClientRegistration>();
        /// <summary>
        /// Pending requests keyed by request Id, filled by SendAndRegister and resolved by
        /// ServerReceive.
        /// </summary>
        private readonly Dictionary<int, ResponseRegistration> responseIds = new Dictionary<int, ResponseRegistration>();

        //authentication
        private LoginRequest loginRequest;
        private string sessionId;

        //dispatcher args
        private int sendRetryCount;

        //ServerReceive
        private bool firstConnect;

        //Connect/ConnectingState
        private bool isConnecting;
        private Socket connectingSocket;

        //threads!
        private bool synchronizeCallbacks;
        private TimeSpan sessionTimeout;
        private double sessionCheckTimeInMilliseconds;
        /// <summary>
        /// ErrorResponse exceptions whose request had no pending registration, read through
        /// NextGlobalError.
        /// </summary>
        private readonly Queue<Exception> globalErrors = new Queue<Exception>();
        private readonly Queue<ReceivedPacketDetails> callbackQueue = new Queue<ReceivedPacketDetails>();

        // Encoding
        private XmlBuffer buffer;
        private IPacketEncoding packetEncoding = new UTF8PacketEncoding();
        private IPacketEncoding currentEncoding;

        // Misc 
        private WorkerThread backgroundThread;
        private Thread callbackThread;
        private DateTime lastActivity = DateTime.UtcNow;
        private int receivedPackets;
        private long receivedBytes;
        private int transmittedPackets;
        private long transmittedBytes;

        #region Lock Monitor (disable in release version)

        private DateTime lockGlobalErrors;
        private DateTime lockNextGlobalError;
        private DateTime lockDispose;
        private DateTime lockClose;
        private DateTime lockRegister;
        private DateTime lockUnregister;
        private DateTime lockUnregister2;
        private DateTime lockSend;
        private DateTime lockMultiSend;
        private DateTime lockConnect;
        private DateTime lockSendAndRegister;
        private DateTime lockSendAndRegister2;
        private DateTime lockServerReceive;

        private bool activeGlobalErrors;
        private bool activeNextGlobalError;
        private bool activeDispose;
        private bool activeClose;
        private bool activeRegister;
        private bool activeUnregister;
        private bool activeUnregister2;
        private bool activeSend;
        private bool activeMultiSend;
        private bool activeConnect;
        private bool activeSendAndRegister;
        private bool activeSendAndRegister2;
        private bool activeServerReceive;
        private bool activeSocketSend;

        #endregion

        #region Events

        event ConnectingEventHandler KEY_CONNECTING = delegate { };
        event EventHandler KEY_CONNECTED = delegate { };
        event EventHandler KEY_DISCONNECTED = delegate { };
        event EventHandler KEY_LOGGED_IN = delegate { };
        event EventHandler KEY_LOGGED_OUT = delegate { };
        event EventHandler KEY_RECONNECTED = delegate { };
        event ErrorEventHandler KEY_ERROR = delegate { };
        event EventHandler KEY_FAIL_OVER = delegate { };
        event ClientPacketEventHandler KEY_PACKET_SENDING = delegate { };
        event ClientPacketEventHandler KEY_PACKET_RECEIVED = delegate { };

        public event ConnectingEventHandler Connecting
        {
            add { this.KEY_CONNECTING += value; }
            remove { this.KEY_CONNECTING -= value; }
        }
        public event EventHandler Connected
        {
            add { this.KEY_CONNECTED += value; }
            remove { this.KEY_CONNECTED -= value; }
        }

        public event EventHandler Disconnected
        {
            add { this.KEY_DISCONNECTED += value; }
            remove { this.KEY_DISCONNECTED -= value; }
        }

        public event EventHandler LoggedIn
        {
            add { this.KEY_LOGGED_IN += value; }
            remove { this.KEY_LOGGED_IN -= value; }
        }

        public event EventHandler LoggedOut
        {
            add { this.KEY_LOGGED_OUT += value; }
            remove { this.KEY_LOGGED_OUT -= value; }
        }

        public event EventHandler Reconnected
        {
            add { this.KEY_RECONNECTED += value; }
            remove { this.KEY_RECONNECTED -= value; }
        }

        /// <summary>
        /// In this event errors from worker threads and internal errors are signaled
        /// The EventHandler has to be registered deliberately by the user
        /// </summary>
        public event ErrorEventHandler Error
        {
            add { this.KEY_ERROR += value; }
            remove { this.KEY_ERROR -= value; }
        }

        /// <summary>
        /// This event is only invoked when a connection is currently established
        /// </summary>
        public event EventHandler FailOver
        {
            add { this.KEY_FAIL_OVER += value; }
            remove { this.KEY_FAIL_OVER -= value; }
        }

        public event ClientPacketEventHandler PacketSending
        {
            add { this.KEY_PACKET_SENDING += value; }
            remove { this.KEY_PACKET_SENDING -= value; }
        }

        public event ClientPacketEventHandler PacketReceived
        {
            add { this.KEY_PACKET_RECEIVED += value; }
            remove { this.KEY_PACKET_RECEIVED -= value; }
        }

        #endregion
        #region Properties

        public string Version
        {
            get { return version; }
        }

        public ILog Log
        {
            get { return log; }
            set
            {
                log = value != null ? value : NullLog.Instance;
                if (backgroundThread != null)
                    backgroundThread.Log = log;
            }
        }

        /// <summary>
        /// Name of the primary server. Null, if not used.
        /// </summary>
        public string PrimaryServer
        {
            get { return primaryServer; }
            set
            {
                if (server != null)
                    throw new ClientException("PrimaryServer can only be changed on a closed connection");
                // An empty name is stored as null, which TryConnect treats as no server.
                primaryServer = String.IsNullOrEmpty(value) ? null : value;
            }
        }

        /// <summary>
        /// Name of the optional backup server. Null, if not used.
        /// </summary>
        public string BackupServer
        {
            get { return backupServer; }
            set
            {
                if (server != null)
                    throw new ClientException("BackupServer can only be changed on a closed connection");
                backupServer = String.IsNullOrEmpty(value) ? null : value;
            }
        }

        /// <summary>
        /// Default port of the server. Implemented in clients derived from ClientSocket.
        /// </summary>
        public int DefaultPort
        {
            get { return defaultPort; }
            set
            {
                if (server != null)
                    throw new ClientException("DefaultPort can only be changed on a closed connection");
                // Valid TCP port range 0 to 65535.
                if (value < 0 || value > 65535)
                    throw new ArgumentOutOfRangeException("value");
                defaultPort = value;
            }
        }

        /// <summary>
        /// Minimal local port for connecting socket. SoldeNex.NET servers will add the user name to allow exactly one connection on this port.
        /// Allows SoldeNex.NET servers to identify their clients which will help reconnecting lost connections.
        /// The value needs to be greater 1023 (not used for common services), a range of 16 or 32 numbers will enable locally multiple connections.
        /// By default, port numbers are not explicitly defined (the value is 0 and the OS automatically chooses free port numbers).
        /// </summary>
        public int MinClientPort { get; set; }

        /// <summary>
        /// Maximal local port for connecting socket. SoldeNex.NET servers will add the user name to allow exactly one connection on this port.
        /// Allows SoldeNex.NET servers to identify their clients which will help reconnecting lost connections.
        /// The value needs to be greater 1023 (not used for common services), a range of 16 or 32 numbers will enable locally multiple connections.
        /// By default, port numbers are not explicitly defined (the value is 0 and the OS automatically chooses free port numbers).
        /// </summary>
        public int MaxClientPort { get; set; }

        /// <summary>
        /// Gets whether the connection is established to the server or not
        /// </summary>
        public bool IsAlive
        {
            get { return server != null; }
        }

        /// <summary>
        /// Gets whether the client is currently connected to the backup server or not
        /// </summary>
        public bool IsBackup
        {
            get { return isBackup; }
        }

        /// <summary>
        /// Timeout to wait for establishing a connection. Default value is 2000 milliseconds.
        /// </summary>
        public TimeSpan ConnectTimeout
        {
            get { return connectTimeout; }
            set
            {
                if (server != null)
                    throw new ClientException("ConnectTimeout can only be changed on a closed connection");
                connectTimeout = value;
            }
        }

        /// <summary>
        /// Timeout value for read and write operations on the connecting socket. Default value is 8000 milliseconds.
        /// </summary>
        public TimeSpan SocketTimeout
        {
            get { return socketTimeout; }
            set { socketTimeout = value; }
        }

        /// <summary>
        /// Timeout value for the session corresponding to the SoldeNex.NET server session (not the .NET session). The value, negotiated on login with the server, determines the time the server is waiting for communication from the client before terminating the session with a logout.
        /// </summary>
        public TimeSpan SessionTimeout
        {
            get { return sessionTimeout; }
            protected set
            {
                sessionTimeout = value;
                // send check request a little bit before session timeout runs out
                sessionCheckTimeInMilliseconds = Math.Max(2000.0, (sessionTimeout - socketTimeout).TotalMilliseconds - 10000.0);
            }
        }

        public IPacketEncoding PacketEncoding
        {
            get { return packetEncoding; }
            set
            {
                if (server != null)
                    throw new ClientException("PacketEncoding can only be changed on a closed connection");
                packetEncoding = value;
            }
        }

        /// <summary>
        /// The encoding instance of the current connection (made by PacketEncoding.Create), e.g. a
        /// DynamicPacketEncoding to switch; null before the first connect.
        /// </summary>
        public IPacketEncoding CurrentEncoding
        {
            get { return currentEncoding; }
        }

        /// <summary>
        /// Gets the UserName of the current login process ("Logged in" or the last unsucessfull login attempt)
        /// </summary>
        public string UserName
        {
            get { return (loginRequest != null) ? loginRequest.UserName : null; }
        }

        public LoginRequest LoginRequest
        {
            get { return loginRequest; }
            set
            {
                if (server != null)
                    throw new ClientException("LoginRequest can only be changed on a closed connection");
                loginRequest = value;
            }
        }

        /// <summary>
        /// Gets the SessionId (recieved from server as a part of LoginResponse) needed for Reconnect. Null if not logged in.
        /// </summary>
        public string SessionId
        {
            get { return sessionId; }
        }

        /// <summary>
        /// Gets or sets the count of allowed retries before a Send call will be considered unsucessfull.
        /// This helps to recover from connection failures without risking that the opponent will recieve
        /// requests more than once.
        /// </summary>
        public int SendRetryCount
        {
            get { return sendRetryCount; }
            set
            {
                if (value > 10)
                    throw new ArgumentOutOfRangeException("value", "Value for SendRetryCount must be in the range 0 and 10");

                // Zero or negative picks 2 attempts with a backup server and 1 without, judged by
                // BackupServer at the time of the call. Values above 10 are rejected.
                if (value <= 0)
                    sendRetryCount = (backupServer != null) ? 2 : 1;
                else
                    sendRetryCount = value;
            }
        }

        /// <summary>
        /// By default (ThrowExceptions=true) certain exceptions like ClientException (or derived ones like TimeoutException) and vioceintexceptions will be thrown in Send calls.
        /// If ThrowExceptions is set to false, non-critical exceptions will not be thrown but can the be found in packets of type ErrorResponse.
        /// </summary>
        public bool ThrowExceptions
        {
            get { return throwExceptions; }
            set { throwExceptions = value; }
        }

        /// <summary>
        /// Determines wether the PacketReceived event will be called in a synchronous way or not.
        /// If SynchronizeCallbacks is set to true, multiple packet callbacks from multiple threads 
        /// (e.g. from multiple receive callbacks from asynchronous sockets) will be executed consecutively. 
        /// By default (SynchronizeCallbacks=false) the execution will be done in parallel and events have to 
        /// be synchronized by the user of the DataAdapter. 
        /// </summary>
        public bool SynchronizeCallbacks
        {
            get { return synchronizeCallbacks; }
            set
            {
                lock (syncRoot)
                {
                    if (synchronizeCallbacks != value)
                    {
                        synchronizeCallbacks = value;
                        // Every change to true starts a new callback thread. Setting false makes
                        // the running one leave its loop on the next pass.
                        if (value)
                        {
                            callbackThread = new Thread(this.ProcessCallbacks);
                            callbackThread.Name = "ProcessCallbacks";
                            callbackThread.IsBackground = true;
                            callbackThread.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the socket connected to the server
        /// </summary>
        public Socket Server
        {
            get { return server; }
        }

        /// <summary>
        /// Get xml schema from ClientRegistration.
        /// </summary>
        public string XmlSchema
        {
            get
            {
                XmlSchemaHelper tmp = new XmlSchemaHelper();
                foreach (ClientRegistration value in packetTypes.Values)
                {
                    tmp.Add(value.TagName, value.PacketType);
                }

                return tmp.GetXsd();
            }
        }

        /// <summary>
        /// Gets whether there are global errors in the queue or not
        /// </summary>
        public bool HasGlobalErrors
        {
            get
            {
                // The timestamp is taken before waiting for the lock and cleared once it is
                // acquired. A nonzero value in LogStatus therefore shows a caller blocked on
                // syncRoot.
                lockGlobalErrors = DateTime.UtcNow;
                lock (syncRoot)
                {
                    activeGlobalErrors = true;
                    lockGlobalErrors = DateTime.MinValue;
                    activeGlobalErrors = false;
                    return globalErrors.Count > 0;
                }
            }
        }

        /// <summary>
        /// Gets the next global error available from the queue
        /// </summary>
        public Exception NextGlobalError
        {
            get
            {
                lockNextGlobalError = DateTime.UtcNow;
                lock (syncRoot)
                {
                    activeNextGlobalError = true;
                    lockNextGlobalError = DateTime.MinValue;
                    activeNextGlobalError = false;
                    return globalErrors.Count > 0 ? globalErrors.Dequeue() : null;
                }
            }
        }
        #endregion

        #region Construction and Destruction

        public ClientSocket()
            : this(null, null, 11000)
        { }

        public ClientSocket(string server, int defaultPort)
            : this(server, null, defaultPort)
        { }

        public ClientSocket(string primaryServer, string backupServer, int defaultPort)
        {
            // Set before anything else so the keep-alive interval is derived from the default 8000
            // ms socket timeout before any connection exists.
            this.SessionTimeout = TimeSpan.FromMinutes(60.0);

            this.PrimaryServer = primaryServer;
            this.BackupServer = backupServer;
            this.DefaultPort = defaultPort;

            // Send and MultiSend make this many attempts in total: 3 with a backup server and 2
            // without.
            this.sendRetryCount = (this.BackupServer != null) ? 3 : 2;

            RegisterDefaultPackets();
        }

        ~ClientSocket()
        {
            Dispose(false);
        }
        #endregion

        #region IDisposable Member

        // Track whether Dispose has been called.
        private bool disposed;

        protected bool Disposed
        {
            get { return disposed; }
        }

        /// <summary>
        /// Releases all resources used by this.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <overloads>Releases the resources used by the client.</overloads>
        /// <summary>
        /// Releases the unmanaged resources used by the client and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources before killing the connection to the adapter
                    lockDispose = DateTime.UtcNow;
                    lock (syncRoot)
                    {
                        activeDispose = true;
                        if (server != null)
                            Close();

                        // Later log calls, including those from threads still running, go to the
                        // null log.
                        log = NullLog.Instance;

                        activeDispose = false;
                        lockDispose = DateTime.MinValue;
                    }
                }
            }

            // Marked as disposed also when called from the finalizer, where the connection is not
            // closed.
            disposed = true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method calls SwitchOver randomly in 50% of all cases to balance strainings on the psrver side
        /// </summary>
        public void LoadBalance()
        {
            if (backupServer == null)
                throw new ClientException("LoadBalance is not available without a BackupServer");
            Random rnd = new Random();
            // Next(100) yields 0 to 99, so values 50 to 99 switch servers in half of the calls. A
            // new Random is seeded from the clock on each call.
            if (rnd.Next(100) >= 50)
                SwitchOver();
        }

        /// <summary>
        /// This method irrelevant of the current connection status determines for the next connection start which server will be used.
        /// If ClientSocket is connecting at the moment this has no effect. If not, ClientSocket disconnected and this is called, the next connection start will be alternate
        /// to the last one. This method will also be called in failure situations or when BackupApplication (Control Center only) decides a failover, but automatic or load balancing 
        /// functionality can use this method additionally (see LoadBalance). A switch from one to another server will fire the FailOver event. Calling this method outside the protected
        /// context of FailOver will cause loss of this request until the next connection start. Must throw an exception if no BackupServer is available.
        /// </summary>
        public void SwitchOver()
        {
            if (backupServer == null)
                throw new ClientException("SwitchOver is not available without a BackupServer");

            // Only the flag changes; the current connection stays, and the choice takes effect on
            // the next connect.
            isBackup = !isBackup;

            if (isBackup)
                log.Info("Switching to BACKUP");
            else
                log.Info("Switching to PRIMARY");
        }

        /// <summary>
        /// Login to server as user with password
        /// </summary>
        public void Login(string userName, string password)
        {
            Login(new LoginRequest(userName, password));
        }

        /// <summary>
        /// Login to server with the specified loginRequest
        /// </summary>
        public void Login(LoginRequest request)
        {
            // Tells Connect that the login is the first packet on a new socket, so no session
            // restore is attempted.
            firstConnect = true;

            loginRequest = request;

            Login();
            // Only this overload raises LoggedIn; Login() alone and BeginLogin never do.
            OnLoggedIn();
        }

        /// <summary>
        /// login method with default loginRequest
        /// </summary>
        public void Login()
        {
            if (loginRequest == null)
            {
                firstConnect = false;
                throw new ArgumentNullException("LoginRequest must not be null", (Exception)null);
            }

            // Every login attempt gets a fresh Id so a late response to an earlier attempt is not
            // matched.
            loginRequest.GenerateNewId();

            try
            {
                log.Info("Trying to login as user '{0}'", loginRequest.UserName);
                // Exceptions are disabled so that ProcessLoginResponse sees an ErrorResponse and
                // throws its exception itself.
                Packet packet = Send(loginRequest, false);
                ProcessLoginResponse(packet as Response, false);
            }
            finally
            {
                // Cleared even on failure so a later reconnect attempts session restore.
                firstConnect = false;
            }
        }

        /// <summary>
        /// Logs out from the server and closes the connection
        /// </summary>
        public void Logout()
        {
            // Credentials and SessionId are cleared by ProcessLogoutResponse whatever the logout
            // status, and the connection is then closed.
            Packet resp = Send(new LogoutRequest(), false);

            ProcessLogoutResponse(resp as Response);

            Close();
        }

        /// <summary>
        /// Reconnect the session, needs a valid sessionId from a recent successfull login
        /// </summary>
        public bool Reconnect(string validSessionId)
        {
            if (validSessionId == null)
                throw new ArgumentNullException("validSessionId");

            Packet packet = Send(new ReconnectRequest(validSessionId));

            ReconnectResponse resp = packet as ReconnectResponse;
            if (resp != null)
                if (resp.Status == ReconnectStatus.Success)
                {
                    sessionId = validSessionId;
                    return true;
                }
            return false;
        }

        /// <summary>
        /// try Reconnect() with sessionId, if that fails try Login() with credentials
        /// </summary>
        public void ReconnectOrLogin(string validSessionId, string userName, string password)
        {
            // A null or empty SessionId skips the reconnect and logs in directly.
            if (!String.IsNullOrEmpty(validSessionId))
            {
                if (Reconnect(validSessionId))
                    return;
            }

            Login(userName, password);
        }

        /// <summary>
        /// Closes the connection to the server. Terminates worker thread.
        /// This will block and wait until the receive thread is finished.
        /// </summary>
        public void Close()
        {
            // The connecting socket is closed before taking the lock, because Connect holds
            // syncRoot for the whole connect attempt. Closing it here is what lets a pending
            // TryConnect give up.
            Socket connecting = connectingSocket;
            if (connecting != null)
            {
                connectingSocket = null;
                log.Info("Aborting socket in connecting state");
                connecting.Close();
            }

            lockClose = DateTime.UtcNow;
            lock (syncRoot)
            {
                activeClose = true;
                if (backgroundThread != null)
                {
                    // The keep-alive worker is stopped first so it cannot reconnect behind this
                    // Close.
                    backgroundThread.Stop();
                    backgroundThread = null;
                }

                if (server != null)
                {
                    try
                    {
                        log.Info("Shutting down and disconnecting socket.");
                        // Errors from shutting down an already broken socket are ignored; server
                        // is cleared and Disconnected raised either way.
                        server.Shutdown(SocketShutdown.Both);
                        server.Disconnect(false);
                        server.Close();
                    }
                    catch
                    { }
                    server = null;
                    OnDisconnected();
                }
                // The next connection always starts with the primary server, so a SwitchOver made
                // before Close has no effect.
                isBackup = false;
                activeClose = false;
                lockClose = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Register packet without callback
        /// </summary>
        public void Register(Type packetType)
        {
            Register(new ClientRegistration(packetType));
        }

        /// <summary>
        /// Register packet with callback
        /// </summary>
        public void Register(Type packetType, ClientCallback callback)
        {
            Register(new ClientRegistration(packetType, callback));
        }

        /// <summary>
        /// Register packet with callback
        /// </summary>
        public void Register(ClientRegistration clientRegistration)
        {
            lockRegister = DateTime.UtcNow;
            lock (syncRoot)
            {
                activeRegister = true;
                ClientRegistration exist;
                // Re-registering a tag without a callback keeps the callback of the earlier
                // registration.
                if (packetTypes.TryGetValue(clientRegistration.TagName, out exist))
                    if (clientRegistration.Callback == null)
                        clientRegistration.Callback = exist.Callback;
                packetTypes[clientRegistration.TagName] = clientRegistration;
                activeRegister = false;
                lockRegister = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Unregister packet
        /// </summary>
        public void Unregister(Type packetType)
        {
            // A registration is created only to derive the tag name used as the key.
            Unregister(new ClientRegistration(packetType));
        }

        /// <summary>
        /// Unregister packet
        /// </summary>
        public void Unregister(string xmlTagName)
        {
            lockUnregister = DateTime.UtcNow;
            lock (syncRoot)
            {
                activeUnregister = true;
                packetTypes.Remove(xmlTagName);
                activeUnregister = false;
                lockUnregister = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Unregister packet
        /// </summary>
        public void Unregister(ClientRegistration clientRegistration)
        {
            lockUnregister2 = DateTime.UtcNow;
            lock (syncRoot)
            {
                activeUnregister2 = true;
                packetTypes.Remove(clientRegistration.TagName);
                activeUnregister2 = false;
                lockUnregister2 = DateTime.MinValue;
            }
        }

        /// <summary>
        /// RegisterAll packets (used for testing)
        /// </summary>
        public void RegisterAll(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            foreach (Type type in assembly.GetTypes())
            {
                if (typeof(Packet).IsAssignableFrom(type))
                    Register(type);
            }
        }

        /// <summary>
        /// UnregisterAll packets (used for testing)
        /// </summary>
        public void UnregisterAll(Assembly assembly)
        {
            if (assembly == null)
                throw new ArgumentNullException("assembly");

            foreach (Type type in assembly.GetTypes())
            {
                if (typeof(Packet).IsAssignableFrom(type))
                    Unregister(type);
            }
        }

        /// <summary>
        /// Sends the specified packet to the server. Wait until the response was recieved
        /// from the server and return it as a result.
        /// </summary>
        public Packet Send(Packet packet)
        {
            return Send(packet, throwExceptions);
        }

        /// <summary>
        /// Sends the specified packet to the server. Wait until the response was recieved
        /// from the server and return it as a result.
        /// </summary>
        public Packet Send(Packet packet, bool enableExceptions)
        {
            if (packet == null)
                throw new ArgumentNullException("packet");
            if (packet is MultiRequest)
                throw new ClientException("Unable to send MultiRequest using method Send, use MultiSend instead");

            int retryCount = sendRetryCount;
            // The post-decrement makes the loop run exactly sendRetryCount times, and retryCount
            // is 0 inside the last attempt. A value of 3 therefore means three sends in total, not
            // three retries after the first.
            while (retryCount-- > 0)
            {
                ResponseRegistration resp;
                try
                {
                    resp = SendAndRegister(packet);
                }
                catch (ConnectionException)
                {
                    throw;
                }
                catch (ClientException)
                {
                    if (retryCount == 0)
                        throw;

                    // Pauses 2 s between attempts that failed while sending, giving the connection
                    // time to recover.
                    System.Threading.Thread.Sleep(2000);
                    continue;
                }

                if (resp != null)
                {
                    // Each attempt waits at most socketTimeout (8000 ms by default) for the
                    // matching response.
                    if (resp.WaitForResponse(socketTimeout))
                    {
                        Packet pac = resp.NextResponse;
                        if (enableExceptions)
                        {
                            ErrorResponse err = pac as ErrorResponse;
                            if (err != null)
                                throw err.Exception;
                        }
                        resp.Close();
                        return pac;
                    }

                    // After a timeout the registration is removed. A late answer then finds no
                    // entry in ServerReceive and is dropped, or queued as a global error if it is
                    // an ErrorResponse.
                    lockSend = DateTime.UtcNow;
                    lock (syncRoot)
                    {
                        activeSend = true;
                        responseIds.Remove(resp.Id);
                        activeSend = false;
                        lockSend = DateTime.MinValue;
                    }
                    resp.Close();

                    // The connection is closed only when another attempt follows. The next
                    // SendAndRegister then opens a fresh socket and resumes the session through
                    // Connect. After the last attempt the loop falls through to the timeout
                    // exception.
                    if (retryCount > 0)
                    {
                        try
                        {
                            // These two exception types raised while Close stops the worker are
                            // ignored so the retry can go ahead.
                            Close();
                        }
                        catch (ThreadAbortException)
                        { }
                        catch (WorkerThreadException)
                        { }

                        // A new Id keeps a response to the abandoned attempt from being taken as
                        // the answer to the retry.
                        Request req = packet as Request;
                        if (req != null)
                            req.GenerateNewId();

                    }
                }
                else
                {
                    // no response required
                    return null;
                }
            }

            throw new ClientException("Timeout expired. The timeout period elapsed prior to completion of the operation or the server is not responding");
        }

        /// <summary>
        /// Multiple response send with no progress callback
        /// </summary>
        public Packet[] MultiSend(MultiRequest multiRequest)
        {
            return MultiSend(multiRequest, null);
        }

        /// <summary>
        /// Multiple response send with progress callback
        /// </summary>
        public Packet[] MultiSend(MultiRequest multiRequest, ClientCallback progressCallback)
        {
            if (multiRequest == null)
                throw new ArgumentNullException("multiRequest");

            int retryCount = sendRetryCount;
            while (retryCount-- > 0)
            {
                ResponseRegistration resp;
                try
                {
                    resp = SendAndRegister(multiRequest);
                }
                catch (ClientException)
                {
                    if (retryCount == 0)
                        throw;

                    System.Threading.Thread.Sleep(2000);
                    continue;
                }

                if (resp == null)
                    throw new ClientException("Registration of the packet type failed");

                Acknowledge ack = new Acknowledge(multiRequest.Id);
                List<Packet> packets = new List<Packet>();
                bool hasResult = false;
                // The wait restarts for every packet, so a long transfer keeps going as long as no
                // gap between packets exceeds socketTimeout. The loop ends on a timeout, an
                // ErrorResponse or MultiResponseDone.
                while (resp.WaitForResponse(socketTimeout))
                {
                    Packet pac = resp.NextResponse;
                    if (pac != null)
                    {
                        ErrorResponse err = pac as ErrorResponse;
                        hasResult = true;
                        if (err != null)
                        {
                            // Uses the ThrowExceptions setting; unlike Send, MultiSend takes no
                            // per-call override.
                            if (throwExceptions)
                                throw err.Exception;
                            packets.Add(pac);
                            break;
                        }
                        else if (pac as MultiResponseDone != null)
                            break;
                        else
                        {
                            packets.Add(pac);
                            // Sends an Acknowledge with the request's Id after every 64th data
                            // packet (64, 128, 192, ...). The mask is equivalent to Count % 64 ==
                            // 0.
                            if ((packets.Count & 63) == 0)
                                SendAndRegister(ack);  // force some activity on the socket to prevent closure by the OS on long send tasks
                            if (progressCallback != null)
                                progressCallback(this, pac);
                        }
                    }
                } // while hasResult

                // A multi-response registration is otherwise removed only by ServerReceive on an
                // error or on MultiResponseDone, so a timeout must remove it here.
                lockMultiSend = DateTime.UtcNow;
                lock (syncRoot)
                {
                    activeMultiSend = true;
                    responseIds.Remove(resp.Id);
                    activeMultiSend = false;
                    lockMultiSend = DateTime.MinValue;
                }
                resp.Close();

                // An error response also counts as a result. Only an attempt that received nothing
                // at all leads to sending the request again.
                if (hasResult)
                {
                    log.Info("Request of type {0} returned {1} response packets", multiRequest.GetType().Name, packets.Count);
                    return packets.ToArray();
                }
                // timeout: retry again
            }

            throw new ClientException("Timeout expired. The timeout period elapsed prior to completion of the operation or the server is not responding");
        }

        /// <summary>
        /// log current status for Debug purpose
        /// </summary>
        public void LogStatus(ILog statusLog)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Current status: IsAlive={0}, IsBackup={1}, LastActivity='{2}'", IsAlive, IsBackup, lastActivity);

            int packetCount = transmittedPackets;
            long byteCount = transmittedBytes;
            // Average bytes per packet; a zero packet count reports 0 instead of dividing by zero.
            sb.AppendFormat("\r\n\tTransmitted: {0} packets, {1} bytes ({2} bytes/packet)", packetCount, byteCount, packetCount == 0 ? 0 : byteCount / packetCount);

            packetCount = receivedPackets;
            byteCount = receivedBytes;
            sb.AppendFormat("\r\n\tReceived: {0} packets, {1} bytes ({2} bytes/packet)", packetCount, byteCount, packetCount == 0 ? 0 : byteCount / packetCount);

            // Entries are matched to lockNames by position, so the order of locks, actives and
            // lockNames must stay aligned.
            DateTime[] locks ={ lockGlobalErrors, lockNextGlobalError, lockDispose, lockClose,
                lockRegister, lockUnregister, lockUnregister2, lockSend, lockMultiSend, lockConnect,
                lockSendAndRegister, lockSendAndRegister2, lockServerReceive };

            bool[] actives ={ activeGlobalErrors, activeNextGlobalError, activeDispose, activeClose,
                activeRegister, activeUnregister, activeUnregister2, activeSend, activeMultiSend, activeConnect,
                activeSendAndRegister, activeSendAndRegister2, activeServerReceive };

            for (int i = 0; i < locks.Length; i++)
                if (locks[i] != DateTime.MinValue)
                {
                    if (actives[i])
                        sb.AppendFormat("\r\n\tActive in {0} for {1} seconds", lockNames[i], DateTime.UtcNow - locks[i]);
                    else
                        sb.AppendFormat("\r\n\tLock in {0} for {1} seconds", lockNames[i], DateTime.UtcNow - locks[i]);
                }

            if (activeSocketSend)
                sb.Append("\r\n\tActive in Socket.Send (no timestamp)");

            statusLog.Info(sb.ToString());
        }
        #endregion

        #region Corresponding methods for asynchronous execution

        public IAsyncResult BeginLogin(string userName, string password, AsyncCallback callback, object state)
        {
            return BeginLogin(new LoginRequest(userName, password), callback, state);
        }
        public IAsyncResult BeginLogin(LoginRequest request, AsyncCallback callback, object state)
        {
            // loginRequest is set on the calling thread; the login itself runs on the thread pool.
            firstConnect = true;

            loginRequest = request;
            return BeginLogin(callback, state);
        }

        public IAsyncResult BeginLogin(AsyncCallback callback, object state)
        {
            ClientAsyncResult asyncResult = new ClientAsyncResult(callback, state);

            ThreadPool.QueueUserWorkItem(new WaitCallback(this.LoginOperation), asyncResult);

            return asyncResult;
        }

        public void EndLogin(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException("asyncResult");

            ((ClientAsyncResult)asyncResult).EndInvoke();
        }

        public IAsyncResult BeginLogout(AsyncCallback callback, object state)
        {
            ClientAsyncResult asyncResult = new ClientAsyncResult(callback, state);

            ThreadPool.QueueUserWorkItem(new WaitCallback(this.LogoutOperation), asyncResult);

            return asyncResult;
        }

        public void EndLogout(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException("asyncResult");

            ((ClientAsyncResult)asyncResult).EndInvoke();
        }

        public IAsyncResult BeginClose(AsyncCallback callback, object state)
        {
            ClientAsyncResult asyncResult = new ClientAsyncResult(callback, state);

            ThreadPool.QueueUserWorkItem(new WaitCallback(this.CloseOperation), asyncResult);

            return asyncResult;
        }

        public void EndClose(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException("asyncResult");

            ((ClientAsyncResult)asyncResult).EndInvoke();
        }

        public IAsyncResult BeginSend(Packet packet, AsyncCallback callback, object state)
        {
            ClientAsyncResult asyncResult = new ClientAsyncResult(callback, state,
                new object[] { packet });

            ThreadPool.QueueUserWorkItem(new WaitCallback(this.SendOperation), asyncResult);

            return asyncResult;
        }

        public IAsyncResult BeginSend(Packet packet, bool enableExceptions, AsyncCallback callback, object state)
        {
            ClientAsyncResult asyncResult = new ClientAsyncResult(callback, state,
                new object[] { packet, enableExceptions });

            ThreadPool.QueueUserWorkItem(new WaitCallback(this.SendOperation), asyncResult);

            return asyncResult;
        }

        public Packet EndSend(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException("asyncResult");

            return (Packet)((ClientAsyncResult)asyncResult).EndInvoke();
        }

        public IAsyncResult BeginMultiSend(MultiRequest multiRequest, AsyncCallback callback, object state)
        {
            ClientAsyncResult asyncResult = new ClientAsyncResult(callback, state,
                new object[] { multiRequest });

            ThreadPool.QueueUserWorkItem(new WaitCallback(this.MultiSendOperation), asyncResult);

            return asyncResult;
        }

        public Packet[] EndMultiSend(IAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException("asyncResult");

            return (Packet[])((ClientAsyncResult)asyncResult).EndInvoke();
        }
        #endregion

        #region Public protected Methods

        /// <summary>
        /// Processes login response packets. Especially, sets SessionId property.
        /// </summary>
        public void ProcessLoginResponse(Response response, bool fireLoggedInEvent)
        {
            LoginResponse loginResponse = response as LoginResponse;
            if (loginResponse == null)
            {
                ErrorResponse errorResponse = response as ErrorResponse;
                if (errorResponse == null)
                    throw new LoginException(LoginStatus.InternalError,
                        string.Format("LoginRequest returned wrong packet of type {0}", response.GetType().FullName));

                throw errorResponse.Exception;
            }

            if (loginResponse.Status != LoginStatus.Success)
            {
                log.Warn("Received LoginResponse with status '{0}'.", loginResponse.Status);
                throw new LoginException(loginResponse.Status, loginResponse.Message);
            }
            else
            {
                log.Info("Received LoginResponse with status '{0}'.", loginResponse.Status);
            }

            // Setting SessionTimeout also recomputes the keep-alive interval from the negotiated
            // value.
            SessionTimeout = loginResponse.SessionTimeout;
            sessionId = loginResponse.SessionId;
            if (fireLoggedInEvent)
                OnLoggedIn();
        }

        /// <summary>
        /// Processes logout response packets
        /// </summary>
        public void ProcessLogoutResponse(Response response)
        {
            LogoutResponse logoutResponse = response as LogoutResponse;
            // Cleared before the status check, so a failed logout also forgets the login and
            // session.
            loginRequest = null;
            sessionId = null;
            firstConnect = false;
            if (logoutResponse != null && logoutResponse.Status == LogoutStatus.Success)
                OnLoggedOut();
        }

        /// <summary>
        /// Method will find the correct ClientRegistration for the unknown packet type and call ProcessPacket(ClientRegistration, Packet)
        /// </summary>
        public void ProcessPacket(Packet packet)
        {
            if (packet == null)
                throw new ArgumentNullException("packet");

            Type packetType = packet.GetType();
            // The tag comes from the XmlRoot element name or, without one, from the type name. It
            // must equal the key used by Register.
            object[] attributes = packetType.GetCustomAttributes(typeof(XmlRootAttribute), true);
            XmlRootAttribute xmlRoot = (attributes.Length > 0) ? attributes[0] as XmlRootAttribute : null;
            string xmlTag = (xmlRoot != null && !String.IsNullOrEmpty(xmlRoot.ElementName)) ? xmlRoot.ElementName : packetType.Name;

            ClientRegistration clientRegistration;
            if (!packetTypes.TryGetValue(xmlTag, out clientRegistration))
                throw new ClientException(string.Format("The specified packet ({0}) is not registered", xmlTag));

            ProcessPacket(clientRegistration, packet);
        }

        /// <summary>
        /// Processes response packets that were extracted from the recieved data. This
        /// method will call registered callbacks in a seperate thread. The main purpose
        /// of this method is to override it in a derived class to process the packets
        /// that were recieved from the server. The XmlPacket base class will implement
        /// some basic packets like handling of multiple responses.
        /// </summary>
        public void ProcessPacket(ClientRegistration clientRegistration, Packet packet)
        {
            // PacketReceived is raised on the calling thread before any callback, and for packets
            // without a callback too.
            OnPacketReceived(packet);

            if (clientRegistration.HasCallback == false)
                return;

            ReceivedPacketDetails packetDetails = new ReceivedPacketDetails(clientRegistration, packet);
            // Queued callbacks run one after another on the callback thread; otherwise each runs
            // on its own thread-pool thread.
            if (synchronizeCallbacks)
            {
                callbackQueue.Enqueue(packetDetails);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(
                   delegate { SecuredThreadAction(packetDetails.DoCallback, this); });
            }
        }

        protected virtual void SecuredThreadAction(WaitCallback method, object state)
        {
            // Exceptions from callbacks are logged and swallowed so they do not end the
            // thread-pool thread.
            try
            {
                method(state);
            }
            catch (Exception ex)
            {
                Log.Error("{0} invoking Method {1} in {2}: {3}", ex.GetType().Name,
                    method.Method.Name, method.Method.DeclaringType, ex.Message);
                Log.Error(ex.StackTrace);
            }
        }

        #endregion

        #region Protected Methods (overridable)
        /// <summary>
        /// Will be raised when a connection starts
        /// </summary>
        protected virtual void OnConnecting(string serverName, IPEndPoint endPoint, bool connectingToBackup)
        {
            KEY_CONNECTING(this, new ConnectingEventArgs(serverName, endPoint, connectingToBackup));
        }

        /// <summary>
        /// Will be raised when the connection has been established
        /// </summary>
        protected virtual void OnConnected()
        {
            KEY_CONNECTED(this, EventArgs.Empty);
        }

        /// <summary>
        /// Will be raised when the connection has been closed (shutdown and disconnect)
        /// </summary>
        protected virtual void OnDisconnected()
        {
            KEY_DISCONNECTED(this, EventArgs.Empty);
        }

        /// <summary>
        /// Will be raised after a successful login with new session
        /// </summary>
        protected virtual void OnLoggedIn()
        {
            KEY_LOGGED_IN(this, EventArgs.Empty);
        }

        /// <summary>
        /// Will be raised after an explicit logut
        /// </summary>
        protected virtual void OnLoggedOut()
        {
            KEY_LOGGED_OUT(this, EventArgs.Empty);
        }

        /// <summary>
        /// Will be raised after an successful login with existing session
        /// </summary>
        protected virtual void OnReconnected()
        {
            KEY_RECONNECTED(this, EventArgs.Empty);
        }

        /// <summary>
        /// Will be raised whenever an exception happens internally (e.g. in the receive callback)
        /// </summary>
        protected virtual void OnError(Exception exception)
        {
            // The message is logged as an error and the full exception, with stack trace, only at
            // debug level.
            log.Error(exception.Message);
            log.Debug("{0}", exception);

            KEY_ERROR(this, new ErrorEventArgs(exception));
        }

        /// <summary>
        /// Will be raised in case of a necessary fail over to the backup server
        /// </summary>
        protected virtual void OnFailOver()
        {
            KEY_FAIL_OVER(this, EventArgs.Empty);
        }

        /// <summary>
        /// Will be raised immediately before the packet will be sent
        /// </summary>
        protected virtual void OnPacketSending(Packet packet)
        {
            KEY_PACKET_SENDING(this, new ClientPacketEventArgs(packet));
        }

        /// <summary>
        /// Will be raised immediately after the receive of a packet
        /// </summary>
        protected virtual void OnPacketReceived(Packet packet)
        {
            KEY_PACKET_RECEIVED(this, new ClientPacketEventArgs(packet));
        }

        #endregion

        #region Private methods

        internal Packet CreatePacket(string xml, out ClientRegistration clientRegistration)
        {
            string tagName = XmlParseHelper.GetTagName(xml);
            // Packets with an unregistered tag produce null and are skipped by ServerReceive.
            if (!packetTypes.TryGetValue(tagName, out clientRegistration))
            {
                log.Warn("No registration found for XML tag <{0}>...", tagName);

                return null;
            }

            return Packet.FromXml(clientRegistration.PacketType, xml);
        }

        private void RegisterDefaultPackets()
        {
            Register(typeof(LoginResponse), LoginCallback);
            Register(typeof(LogoutResponse), LogoutCallback);
            Register(typeof(ConnectResponse), ConnectCallback);
            Register(typeof(ReconnectResponse), ReconnectCallback);
            Register(typeof(ErrorResponse));
            Register(typeof(MultiResponseInProgress));
            Register(typeof(MultiResponseDone));
        }

        /// <summary>
        /// Tries to connect the socket to the server. Flag determins whether this method will wait the
        /// complete connectTimeout or will return immediatly after a failure.
        /// </summary>
        private bool TryConnect(bool forceWaitOnFailure)
        {
            try
            {
                // isBackup alone chooses the server; SwitchOver and Connect change it.
                string selectedServer = isBackup ? backupServer : primaryServer;
                if (selectedServer == null)
                {
                    log.Warn("Called with invalid server name (Server=null, IsBackup={0})", isBackup);
                    return false;
                }

                IPEndPoint[] endPoints;
                bool isConnected = false;

                try
                {
                    endPoints = SocketHelper.ResolveEndPoint(selectedServer, defaultPort);
                }
                catch (SocketException e)
                {
                    log.Error("Server host name could not be resolved (Server='{0}', IsBackup={1})", selectedServer, isBackup);
                    log.Debug("{0}", e);

                    // Waits 1 s before reporting a failed host lookup.
                    System.Threading.Thread.Sleep(1000);
                    return false;
                }

                foreach (IPEndPoint endPoint in endPoints)
                {
                    OnConnecting(selectedServer, endPoint, isBackup);
                    log.Info("Trying to connect socket to EndPoint={0}, Timeout={1} (ms)", endPoint, (int)connectTimeout.TotalMilliseconds);

                    int minPort = this.MinClientPort;
                    int maxPort = this.MaxClientPort;
                    // A port range is used only when both bounds are positive. Otherwise the loop
                    // below runs once with port 0 and the operating system picks the local port.
                    if( minPort <= 0 || maxPort <= 0 )
                    {
                        // no local port explicitly requested, choose it automatically
                        minPort = 0;
                        maxPort = 0;
                    }

                    // try first with requested port, e.g. 9000, as long as the next is not available
                    for( int clientPort = minPort; clientPort <= maxPort; clientPort++ )
                    {
                        try
                        {
                            connectingSocket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                            if( clientPort != 0 )
                            {
                                // explicitly bound connecting sockets on the socket might get closed with less priority when calls get delayed (redundant devices with limited resources)
                                connectingSocket.Bind( new IPEndPoint(IPAddress.Any, clientPort) );
                            }

                            // Read and write timeouts are in milliseconds and also bound the
                            // blocking ConnectRequest handshake below.
                            connectingSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, (int)socketTimeout.TotalMilliseconds);
                            connectingSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, (int)socketTimeout.TotalMilliseconds);
                            connectingSocket.SendTimeout = (int)socketTimeout.TotalMilliseconds;

                            SocketHelper connectHelper = new SocketHelper(connectingSocket);
                            if (connectHelper.Connect(endPoint, connectTimeout))
                            {
                                if( clientPort != 0 )
                                {
                                    log.Info("Connected socket uses local port {0}", clientPort );
                                }
                                isConnected = true;
                                break;
                            }

                            // Only AddressAlreadyInUse moves on to the next local port; any other
                            // connect failure ends this endpoint and tries the next resolved
                            // address.
                            SocketException exp = connectHelper.Exception as SocketException;
                            if(exp != null && exp.SocketErrorCode == SocketError.AddressAlreadyInUse)
                            {
                                // socket creation did indeed success, but socket will never get connected because another one already is connected on this port
                                // -> continue with next port
                                continue;
                            }
                            break;
                        }
                        catch (SocketException connectError)
                        {
                            // Bind or connect threw. On the last port of an explicit range the
                            // error is rethrown and reaches the outer catch, which returns false.
                            connectingSocket.Close();
                            if(maxPort != 0 && clientPort == maxPort)
                            {
                                log.Error("A socket port in range {0}..{1} is not available", minPort, maxPort );
                                log.Debug("{0}", connectError);
                                throw;
                            }
                        }

                    }// for( clientPort = minPort...

                    if (isConnected)
                        break;
                }

                if (!isConnected)
                {
                    if (connectingSocket != null)
                        log.Error("Connect failed");

                    // The loop polls every 100 ms until connectTimeout has passed or Close has
                    // nulled connectingSocket; with 2000 ms that is at most 20 sleeps.
                    if (forceWaitOnFailure)
                    {
                        // connectHelper returned already but connecting socket not (will timeout)
                        // wait complete timeout to let the actual connector socket fail!
                        DateTime startTime = DateTime.UtcNow;
                        for (TimeSpan timeout = connectTimeout - (DateTime.UtcNow - startTime);
                            timeout.Ticks > 0 && connectingSocket != null;
                            timeout -= TimeSpan.FromMilliseconds(100.0))
                        {
                            Thread.Sleep(100);
                        }
                    }

                    // connectingSocket is null here when Close aborted the attempt or when no
                    // socket was created. Either ends the connect instead of trying the other
                    // server.
                    if (connectingSocket == null)
                    {
                        log.Error("Connect aborted");
                        throw new ConnectionException("Unable to establish a connection to the server " + selectedServer,
                            selectedServer, (string)null);
                    }

                    // try again with auto reset event or move to backup server
                    connectingSocket = null;
                    return false;
                }

                // used to check whether the local endpoint can be used as an ID in this way (server logging)
                currentEncoding = packetEncoding.Create(((IPEndPoint)connectingSocket.LocalEndPoint).Address);
                buffer = new XmlBuffer(currentEncoding);
                // From this point IsAlive reports true and property setters that require a closed
                // connection throw.
                server = connectingSocket;
                connectingSocket = null;

                // send ConnectRequest and establish env (needed for some server that handle xml processing instructions)
                ConnectRequest connReq = new ConnectRequest { ClientTimeStamp = DateTime.UtcNow };
                byte[] xmlBytes = currentEncoding.Encode(connReq.ToXml());
                OnPacketSending(connReq);
                server.Send(xmlBytes, 0, xmlBytes.Length, SocketFlags.None);

                // wait for this response before any other communication is established (TCP)
                int read = server.Receive(data, 0, data.Length, SocketFlags.None);
                if (read <= 0)
                {
                    log.Error("Received an error while connecting; Connect failed");
                    server.Close();
                    server = null;
                    return false;
                }

                // parse response
                buffer.Append(data, 0, read);
                string xml = buffer.ExtractXmlDocument();
                if (xml == null)
                {
                    log.Error("Received invalid data from server; Connect failed");
                    server.Close();
                    server = null;
                    return false;
                }

                // From here ServerReceive handles all incoming data. The socket is passed as state
                // so stale completions can be recognised.
                server.BeginReceive(data, 0, data.Length, SocketFlags.None, ServerReceive, server);
                log.Info("Connect successfull");
                return true;
            }
            catch (SocketException ex)
            {
                log.Error("Connect failed: {0}", ex.Message);
                log.Debug("{0}", ex);

                // A socket set before the failure is disconnected and cleared so the next attempt
                // starts from a clean state.
                if (server != null)
                {
                    server.Disconnect(false);
                    server = null;
                }
                return false;
            }
        }

        private void Connect()
        {
            lockConnect = DateTime.UtcNow;
            bool reconnected;
            lock (syncRoot)
            {
                activeConnect = true;
                reconnected = (server == null);
                if (reconnected)
                {
                    // The lock is re-entrant on the same thread. This flag stops a nested Connect,
                    // for example from a Connecting or Connected handler, from starting a second
                    // attempt while TryConnect runs.
                    if (isConnecting)
                    {
                        activeConnect = false;
                        lockConnect = DateTime.MinValue;
                        return;
                    }

                    isConnecting = true;
                    try
                    {
                        // With no backup server and the primary selected, there is nothing to fail
                        // over to. The only attempt therefore waits the full connect timeout on
                        // failure. Otherwise the first attempt returns quickly and the alternate
                        // server gets the full wait.
                        bool noAlternateServer = (!isBackup && backupServer == null);
                        if (!TryConnect(noAlternateServer))
                        {
                            // first try alternate server (especialy if primary has not been tested yet)
                            if (noAlternateServer)
                                throw new ConnectionException("Unable to establish a connection to the primary server",
                                    PrimaryServer, (string)null);

                            // The flipped server choice stays in effect after success, so later
                            // reconnects start with the server that worked, until Close resets it
                            // to primary.
                            isBackup = !isBackup;
                            if (!TryConnect(true))
                                throw new ConnectionException("Unable to establish a connection to the primary or backup server",
                                    PrimaryServer, BackupServer);
                        }
                        OnConnected();

                        // The keep-alive worker is created once per connection and stays until
                        // Close stops it; reconnects made by the worker reuse it.
                        if (backgroundThread == null)
                        {
                            // start session keep-alive background thread
                            backgroundThread = new WorkerThread(ConnectionCheck, TimeSpan.FromSeconds(10.0))
                            { Log = log };
                            backgroundThread.MinimumTime = backgroundThread.WaitingTime;
                            backgroundThread.Start();
                        }
                    }
                    finally
                    {
                        isConnecting = false;
                        activeConnect = false;
                        lockConnect = DateTime.MinValue;
                    }
                }
                else
                {
                    activeConnect = false;
                    lockConnect = DateTime.MinValue;
                }
            }

            // Session restore runs after the lock is released, because it sends through Send and
            // SendAndRegister. By then server is set, so the nested Connect does nothing.
            if (reconnected)
            {
                // Login sets firstConnect, and the LoginRequest itself is the first packet on the
                // new socket, so there is no session to resume.
                if (firstConnect)
                {
                    // ignores the situation if the first connect is successfull but the login fails:
                    // The situation will be cleared at the first login retry...
                    firstConnect = false;
                    return;
                }

                if (sessionId != null)
                {
                    // retry reconnect
                    log.Info("Trying to reconnect with SessionId={0}", sessionId);
                    // Exceptions are disabled so that an ErrorResponse arrives as a packet. It
                    // then fails the ReconnectResponse cast and is reported as the timeout below.
                    Packet response = Send(new ReconnectRequest(sessionId), false);

                    ReconnectResponse resp = response as ReconnectResponse;
                    if (resp == null)
                    {
                        log.Info("Received no ReconnectResponse (timeout)");
                        throw new ClientException("Reconnect was not successfull, operation timed out");
                    }

                    // The server does not know the session, as after a fail-over to the other
                    // server. A full login is performed with the stored request, and FailOver is
                    // raised even when no stored request exists.
                    if (resp.Status == ReconnectStatus.UnknownSession)
                    {
                        // this is a fail over situation and we have to relogon
                        // and might receive partial duplicated data due to the failure
                        log.Info("Received ReconnectResponse with status 'UnknownSession'.");

                        if (loginRequest != null)
                        {
                            try
                            {
                                Login();
                            }
                            catch (Exception ex)
                            {
                                throw new FailOverException("Login to fail-over server failed", ex);
                            }
                        }

                        OnFailOver();
                        return;
                    }
                    else
                    {
                        log.Info("Received ReconnectResponse with status '{0}'.", resp.Status);

                        if (resp.Status != ReconnectStatus.Success)
                            throw new ClientException(string.Format("Reconnect returned status {0}: {1}", resp.Status, resp.Message));
                    }
                }

                // Also raised when no SessionId was held, i.e. any new connection not made by
                // Login.
                OnReconnected();
            }
        }

        private ResponseRegistration SendAndRegister(Packet packet)
        {
            // Makes sure a socket exists; after a drop this may also resume or re-create the
            // session before the packet is sent.
            Connect();

            // PacketSending handlers run before the lock is taken.
            OnPacketSending(packet);

            Request request = packet as Request;
            string xml = packet.ToXml();
            ResponseRegistration resp = null;
            bool errorTryAgain = false;

            lockSendAndRegister = DateTime.UtcNow;
            lock (syncRoot)
            {
                activeSendAndRegister = true;
                // Encoding is done under the lock because currentEncoding is replaced on every
                // successful connect.
                byte[] xmlBytes = currentEncoding.Encode(xml);

                if (request != null)
                {
                    // Registered before the bytes go out so a quick response cannot arrive without
                    // an entry. A MultiRequest registration is not single-call, so it survives its
                    // many responses.
                    resp = new ResponseRegistration(request.Id, !(packet is MultiRequest));
                    // The indexer replaces any registration already stored under the same Id.
                    responseIds[request.Id] = resp;
                }

                // First attempt to send.
                // In case of failure we check the connection and retry the attemp
                try
                {
                    try
                    {
                        activeSocketSend = true;
                        server.Send(xmlBytes);
                        activeSocketSend = false;
                        lastActivity = DateTime.UtcNow;
                        transmittedPackets++;
                        transmittedBytes += xmlBytes.Length;
                    }
                    catch (SocketException)
                    {
                        // A failed socket write marks the connection as lost. The second Connect
                        // below opens a new one, and the registration made above stays in place
                        // for the resend.
                        server = null;
                        errorTryAgain = true;
                        OnDisconnected();
                    }
                }
                finally
                {
                    activeSocketSend = false;
                    activeSendAndRegister = false;
                    lockSendAndRegister = DateTime.MinValue;
                }
            }

            if (errorTryAgain)
            {
                Connect();

                // Second attempt to send
                lockSendAndRegister2 = DateTime.UtcNow;
                lock (syncRoot)
                {
                    activeSendAndRegister2 = true;
                    // Encoded again because Connect may have created a new currentEncoding for the
                    // new socket.
                    byte[] xmlBytes = currentEncoding.Encode(xml);

                    try
                    {
                        try
                        {
                            activeSocketSend = true;
                            server.Send(xmlBytes);
                            activeSocketSend = false;
                            lastActivity = DateTime.UtcNow;
                            transmittedPackets++;
                            transmittedBytes += xmlBytes.Length;
                        }
                        catch (SocketException e)
                        {
                            // Wrapped as ClientException so Send's retry loop treats it like any
                            // other failed attempt.
                            throw new ClientException("Sending data to server failed", e);
                        }
                    }
                    finally
                    {
                        activeSocketSend = false;
                        activeSendAndRegister2 = false;
                        lockSendAndRegister2 = DateTime.MinValue;
                    }
                }
            }

            return resp;
        }

        #endregion

        #region Dispatchers for executing methods asynchronously

        private void LoginOperation(Object asyncResult)
        {
            ClientAsyncResult async = (ClientAsyncResult)asyncResult;

            try
            {
                Login();
                async.Result = null;
            }
            catch (Exception ex)
            {
                // The exception is kept in the async result and surfaces through the matching End
                // call instead of on the thread-pool thread.
                async.Exception = ex;
            }
        }

        private void LogoutOperation(Object asyncResult)
        {
            ClientAsyncResult async = (ClientAsyncResult)asyncResult;

            try
            {
                Logout();
                async.Result = null;
            }
            catch (Exception ex)
            {
                async.Exception = ex;
            }
        }

        private void CloseOperation(Object asyncResult)
        {
            ClientAsyncResult async = (ClientAsyncResult)asyncResult;

            try
            {
                Close();
                async.Result = null;
            }
            catch (Exception ex)
            {
                async.Exception = ex;
            }
        }

        private void SendOperation(Object asyncResult)
        {
            ClientAsyncResult async = (ClientAsyncResult)asyncResult;

            try
            {
                // Args holds one element for the BeginSend overload without enableExceptions and
                // two for the one with it.
                if (async.Args.Length == 1)
                    async.Result = Send((Packet)async.Args[0]);
                else
                    async.Result = Send((Packet)async.Args[0], (bool)async.Args[1]);
            }
            catch (Exception ex)
            {
                async.Exception = ex;
            }
        }

        private void MultiSendOperation(Object asyncResult)
        {
            ClientAsyncResult async = (ClientAsyncResult)asyncResult;

            try
            {
                async.Result = MultiSend((MultiRequest)async.Args[0]);
            }
            catch (Exception ex)
            {
                async.Exception = ex;
            }
        }

        #endregion

        /// <summary>
        /// This function is called by the thread to perform ReceiveTimeout checks for the connection and automatic reconnects.
        /// </summary>
        private void ConnectionCheck(object sender, EventArgs e)
        {
            // Runs on the background worker, which Connect starts with a 10 s interval. While no
            // socket exists, this call is the automatic reconnect. Its exceptions are swallowed so
            // the worker keeps retrying.
            if (server == null)
            {
                // try to connect again
                try
                {
                    Connect();
                }
                catch
                { }
            }
            else if (Math.Abs((DateTime.UtcNow - lastActivity).TotalMilliseconds) > sessionCheckTimeInMilliseconds)
            {
                Send(new Ping());
            }
        }

        /// <summary>
        /// Non-threadsave function that processes all registered callbacks (synchronized).
        /// </summary>
        private void ProcessCallbacks()
        {
            while (true)
            {
                ReceivedPacketDetails item = null;
                lock (syncRoot)
                {
                    // The thread ends as soon as SynchronizeCallbacks is false; queued items left
                    // behind are not run.
                    if (!synchronizeCallbacks)
                        break;

                    if (callbackQueue.Count > 0)
                        item = callbackQueue.Dequeue();
                }

                if (item != null)
                {
                    Stopwatch timer = Stopwatch.StartNew();

                    try
                    {
                        item.DoCallback(this);
                    }
                    catch (Exception e)
                    {
                        Log.Error("{0} in DoCallback: {1}", e.GetType().Name, e.Message);
                        Log.Error(e.StackTrace);
                    }

                    Performance.Add("ClientSocket.Process" + item.ClientRegistration.TagName, timer.Elapsed);
                }
                else
                {
                    // Polls the queue every 10 ms while it is empty.
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// This function is called by the thread to recieve packets from the server.
        /// </summary>
        private void ServerReceive(IAsyncResult ar)
        {
            Socket serverSocket = (Socket)ar.AsyncState;

            lockServerReceive = DateTime.UtcNow;
            // All receive processing, including PacketReceived handlers raised through
            // ProcessPacket, runs while holding syncRoot. Sends and registrations on other threads
            // wait until it finishes.
            lock (syncRoot)
            {
                activeServerReceive = true;

                try
                {
                    int read = serverSocket.EndReceive(ar);

                    // Ignore all packets from old sockets after Disconnect/Reconnct
                    // Disconnect sets this.server to null
                    // Reconnect/ServerReceive sets this.server to new connected socket
                    // Check may now ignore all old packets comming from old socket instances
                    if (serverSocket != server)
                    {
                        if (server != null)
                            log.Warn("Asynchronous socket receive executed on wrong instance. Data ignored.");
                        return;
                    }

                    // Check if this is a valid recieve - in some special situations EndReceive(ar) may return 0
                    if (read <= 0)
                    {
                        this.server = null;
                        if (read == 0)
                            log.Info("Asynchronous socket receive stopped. Connection closed.");
                        else
                            log.Warn("Asynchronous socket receive failed ({0}). Connection closed.", read);

                        OnDisconnected();
                        return;
                    }

                    receivedBytes += read;

                    buffer.Append(data, 0, read);

                    // Go through the buffer to extract all the packages. Packages can be
                    // fragmented over multiple receives so the connection instance stores
                    // partial data between calls to the receive callback
                    string xml;
                    // A receive can hold several documents or only part of one. Every complete
                    // document is taken out, and any trailing fragment stays in the buffer for the
                    // next receive.
                    while ((xml = buffer.ExtractXmlDocument()) != null)
                    {
                        ClientRegistration clientRegistration;
                        Packet packet = CreatePacket(xml, out clientRegistration);
                        if (packet != null)
                        {
                            receivedPackets++;

                            Response response = packet as Response;
                            if (response != null)
                            {
                                // successfull parsing implies that no exception occurs
                                ErrorResponse error = packet as ErrorResponse;

                                ResponseRegistration resp;
                                // Only responses with a pending registration are delivered to a
                                // waiting Send or MultiSend. Unmatched ones are dropped here,
                                // except errors, which become global errors.
                                if (responseIds.TryGetValue(response.Id, out resp))
                                {
                                    resp.Add(response);

                                    // Multi-request registrations stay until a fault or the final
                                    // MultiResponseDone; single calls end with their first
                                    // response.
                                    if (resp.SingleCall || error != null || packet is MultiResponseDone)
                                        // Remove registration after single call or fault or the final data packet
                                        responseIds.Remove(response.Id);
                                }
                                else
                                {
                                    // queue as global error if no registration was found
                                    if (error != null)
                                        globalErrors.Enqueue(error.Exception);
                                }
                            }

                            // Every parsed packet, responses included, also goes through the
                            // PacketReceived event and any registered callback.
                            ProcessPacket(clientRegistration, packet);
                        }
                    }

                    // continue until the connection is disconnected
                    server.BeginReceive(data, 0, data.Length, SocketFlags.None, ServerReceive, server);
                }
                catch (ObjectDisposedException)
                {
                    // socket has been closed by main thread/object dispose 
                }
                catch (Exception exception)
                {
                    // The connection is dropped only if the failing socket is still the current
                    // one, so a failure on an old socket cannot close a newer connection.
                    if (server == (Socket)ar.AsyncState)
                    {
                        server = null;
                        OnDisconnected();
                    }
                    OnError(exception);
                }
                finally
                {
                    activeServerReceive = false;
                    lockServerReceive = DateTime.MinValue;
                }
            } // lock
        }

        /// <summary>
        /// logs the sucessfull login
        /// </summary>
        private void LoginCallback(ClientSocket client, Packet packet)
        {
            LoginResponse resp = (LoginResponse)packet;
            log.Info("SessionId = '{0}'", resp.SessionId);
        }

        /// <summary>
        /// logs the sucessfull disconnect
        /// </summary>
        private void LogoutCallback(ClientSocket client, Packet packet)
        {
            log.Info("Logged out.");
        }

        /// <summary>
        /// logs last connect time from server
        /// </summary>
        private void ConnectCallback(ClientSocket client, Packet packet)
        {
            ConnectResponse resp = (ConnectResponse)packet;
            log.Info("Current server time is {0}", resp.ServerTimeStamp);
        }

        /// <summary>
        /// logs success or error of ReconnectRequest
        /// </summary>
        private void ReconnectCallback(ClientSocket client, Packet packet)
        {
            ReconnectResponse resp = (ReconnectResponse)packet;
            if (resp.Status == ReconnectStatus.Success)
                log.Info("SessionId = '{0}'", resp.SessionId);
            else
                log.Info("{0}: {1}", resp.Status, resp.Message);
        }


        private static string[] lockNames = new string[]{
                "GlobalErrors",
                "NextGlobalError",                    
                "Dispose",   
                "Close",  
                "Register", 
                "Unregister",   
                "Unregister2",  
                "Send",  
                "MultiSend",    
                "Connect",   
                "SendAndRegister",  
                "SendAndRegister2", 
                "ServerReceive", 
                "ServerReceive2",  
                "ServerReceive3"  
        };
    }
}
