using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SoldeNex.Net.Core.Encoding;
using SoldeNex.Net.Core.Http;
using SoldeNex.Net.Core.Log;
using SoldeNex.Net.Core.Packets;
using SoldeNex.Net.Core.Threading;
using SoldeNex.Net.Core.Xml;

namespace SoldeNex.Net.Core
{
	/// <summary>
	/// This class implements the Soldenex.Net Server Socket
	/// </summary>
	public class ServerSocket : IServer, IService, ILogger, IDisposable
	{
		/// -------------------------------------------------------------
		/// <summary>
		/// Version string: Major.Minor.Revision
		/// </summary>
		internal const string version = "1.0.6";

		/// <summary>
		/// Name of the core assembly, sorted first when listing packet types
		/// </summary>
		private const string CoreAssemblyName = "SoldeNex.Net.Core";

		/// -------------------------------------------------------------
		/// <summary>
		/// Server settings associated with this server
		/// </summary>
		private Settings settings;

		/// <summary>
		/// Registered packet types by xml tag name
		/// </summary>
		private readonly Dictionary<string, PacketRegistration> packetTypes = 
			new Dictionary<string, PacketRegistration>();

		/// <summary>
		/// Server endpoint to connect to when using client mode
		/// </summary>
		private IPEndPoint serverEndPoint;

		// Active socket, we listen on all ip addresses of this machine on the specified port
		private Socket serverSocket;

		private bool isDualMode;

		/// <summary>
		/// Session handler associated with this ServerSocket
		/// </summary>
		private ISessionHandler sessionHandler = new SessionHandler();

		/// <summary>
		/// Encoding associated with this ServerSocket
		/// </summary>
		private IPacketEncoding packetEncoding = new UTF8PacketEncoding();

		/// <summary>
		/// Log associated with this ServerSocket
		/// </summary>
		private ILog log = NullLog.Instance;

		/// <summary>
		/// Session check thread checks if sessions have timed out
		/// </summary>
		private WorkerThread sessionCheckThread;

		/// <summary>
		/// Time that a session waits to timeout after being abandoned
		/// </summary>
		private TimeSpan sessionTimeout = TimeSpan.FromMinutes(60.0);

		/// <summary>
		/// Defines the maximum length of the pending connections queue
		/// </summary>
		private int listenBackLog = 10;

		/// <summary>
		/// Storage for HtmlEnabled flag.
		/// </summary>
		private bool httpEnabled;

		/// <summary>
		/// Storage for HtmlDebugModeEnabled flag.
		/// </summary>
		private bool httpDebugMode;

		/// <summary>
		/// Storage for HtmlConfiguration;
		/// </summary>
		private HtmlConfiguration htmlConfiguration;

		/// <summary>
		/// Storage for HtmlStyleSheet;
		/// </summary>
		private HtmlStyleSheet htmlStyleSheet;

		/// <summary>
		/// Storage for html files.
		/// </summary>
		private readonly HtmlFiles htmlFiles = new HtmlFiles();

		/// <summary>
		/// Security precaution: Attempting to register the same user twice will disconnect the user.
		/// </summary>
		private List<int> loginAddressList = new List<int>();

		private List<int> loginIdList = new List<int>();

		private List<DateTime> loginTimestamp = new List<DateTime>();

		/// <summary>
		/// Storage for Disposed flag.
		/// </summary>
		private bool disposed;

		/// -------------------------------------------------------------
		/// <summary>
		/// Fires when ever an user authenticates him/herself for this session
		/// </summary>
		/// <remarks>
		/// If this event is not handled the authentication fails
		/// </remarks>
		private event PacketEventHandler authenticate;

		/// <summary>
		/// Fires when a session has finished logging in
		/// </summary>
		/// <remarks>
		/// To change the session object you can use the ServerSocket.ChangeSession method
		/// </remarks>
		private event PacketEventHandler loggedIn;

		/// <summary>
		/// Fires when a session has finished reconnecting
		/// </summary>
		private event PacketEventHandler reconnected;

		/// <summary>
		/// Fires when a session is going to log out
		/// </summary>
		private event PacketEventHandler loggingOut;

		/// -------------------------------------------------------------
		/// <summary>
		/// Fires when ever an user authenticates him/herself for this session
		/// </summary>
		public event PacketEventHandler Authenticate
		{
			add { authenticate += value; }
			remove { authenticate -= value; }
		}

		/// <summary>
		/// Fires when a session has finished logging in
		/// </summary>
		public event PacketEventHandler LoggedIn
		{
			add { loggedIn += value; }
			remove { loggedIn -= value; }
		}

		/// <summary>
		/// Fires when a session has finished reconnecting
		/// </summary>
		public event PacketEventHandler Reconnected
		{
			add { reconnected += value; }
			remove { reconnected -= value; }
		}

		/// <summary>
		/// Fires when a session is going to log out
		/// </summary>
		public event PacketEventHandler LoggingOut
		{
			add { loggingOut += value; }
			remove { loggingOut -= value; }
		}

		/// -------------------------------------------------------------
		/// <summary>
		/// Server library version
		/// </summary>
		public string Version
		{
			get { return ServerSocket.version; }
		}

		/// <summary>
		/// Determines whether the network listener is alive
		/// </summary>
		public bool IsAlive
		{
			get { return serverSocket != null; }
		}

		/// <summary>
		/// Server settings associated with this server
		/// </summary>
		public Settings Settings
		{
			get { return settings; }
		}

		/// <summary>
		/// Server endpoint to connect to when using client mode
		/// </summary>
		public IPEndPoint ServerEndPoint
		{
			get { return serverEndPoint; }

			set
			{
				if (serverSocket != null)
				{
					throw new ServerException("ServerEndPoint can only be changed on a closed connection");
				}

				serverEndPoint = value;
			}
		}

		/// <summary>
		/// Session handler associated with this server
		/// </summary>
		public ISessionHandler SessionHandler
		{
			get { return sessionHandler; }

			set
			{
				if (serverSocket != null)
				{
					throw new ServerException("SessionHandler can only be changed on a closed connection");
				}

				sessionHandler = value;
			}
		}

		/// <summary>
		/// Packet encoding associated with this server
		/// </summary>
		public IPacketEncoding PacketEncoding
		{
			get { return packetEncoding; }

			set
			{
				if (serverSocket != null)
				{
					throw new ServerException("PacketEncoding can only be changed on a closed connection");
				}

				packetEncoding = value;
			}
		}

		/// <summary>
		/// Defines the maximum length of the pending connections queue
		/// </summary>
		public int ListenBackLog
		{
			get { return listenBackLog; }

			set
			{
				if (serverSocket != null)
				{
					throw new ServerException("ListenBackLog can only be changed on a closed connection");
				}

				if (value < 1)
				{
					throw new ArgumentException("ListenBackLog must be positive");
				}

				listenBackLog = value;
			}
		}

		/// <summary>
		/// Log for this server socket
		/// </summary>
		public ILog Log
		{
			get { return log; }

			set
			{
				log = value == null ? NullLog.Instance : value;
				sessionCheckThread.Log = log;
				sessionHandler.Log = log;
			}
		}

		/// <summary>
		/// Time that a session waits to timeout after request was called and refCount reaches 0
		/// </summary>
		public TimeSpan SessionTimeout
		{
			get { return sessionTimeout; }

			set
			{
				if (value.TotalSeconds < 10.0)
				{
					throw new ArgumentException("SessionTimeout must be at least 10 seconds");
				}

				sessionTimeout = value;
			}
		}

		/// <summary>
		/// Gets an xsd file that inludes all xml tags associated with this server socket
		/// </summary>
		public string XmlSchema
		{
			get
			{
				var xsdHelper = new XmlSchemaHelper();

				foreach (PacketRegistration packetRegistration in packetTypes.Values)
				{
					xsdHelper.Add(packetRegistration.TagName, packetRegistration.PacketType);
				}

				return xsdHelper.GetXsd();
			}
		}

		/// <summary>
		/// Enables or disables HTML processing. (Default: disabled)
		/// </summary>
		public bool HttpEnabled
		{
			get { return httpEnabled; }

			set
			{
				httpEnabled = value;

				if (value)
				{
					if (htmlConfiguration == null)
					{
						htmlConfiguration = HtmlConfiguration.Default;
					}

					if (htmlStyleSheet == null)
					{
						htmlStyleSheet = HtmlStyleSheet.SoldeNex;
					}
				}
			}
		}

		/// <summary>
		/// Determines whether the HTML file should be reloaded on every request.
		/// </summary>
		/// <remarks>
		/// The HTML GUI reloads traces.html, chat.html and dcl.html after every message sent
		/// to the ServerSocket if this flag is set.
		/// </remarks>
		public bool HttpDebugMode
		{
			get { return httpDebugMode; }
			set { httpDebugMode = value; }
		}

		/// <summary>
		/// HTML configuration storage for generating HTML GUIs.
		/// </summary>
		public HtmlConfiguration HtmlConfiguration
		{
			get { return htmlConfiguration; }

			set
			{
				if (value == null && httpEnabled)
				{
					throw new ArgumentNullException("value");
				}

				htmlConfiguration = value;
			}
		}

		/// <summary>
		/// HTML style sheet storage for generating HTML GUIs.
		/// </summary>
		public HtmlStyleSheet HtmlStyleSheet
		{
			get { return htmlStyleSheet; }

			set
			{
				if (value == null && httpEnabled)
				{
					throw new ArgumentNullException("value");
				}

				htmlStyleSheet = value;
			}
		}

		/// <summary>
		/// HTML files.
		/// </summary>
		public HtmlFiles HtmlFiles
		{
			get { return htmlFiles; }
		}

		/// <summary>
		/// Default constructor comsumes port 10000
		/// </summary>
		public ServerSocket()
			: this((IPEndPoint)null)
		{
		}

		/// <summary>
		/// Constructor which uses IP address and port to consume for listening
		/// </summary>
		/// <param name="serverAddress"></param>
		/// <param name="port"></param>
		public ServerSocket(IPAddress serverAddress, int port)
			: this(new IPEndPoint(serverAddress, port))
		{
		}

		/// <summary>
		/// Constructor which uses IP endpoint object to specify the listener of this server. This ctor
		/// is used in connection mode. Use a configuration file parameter "settings" to overwrite
		/// the endpoint with a XML specified file.
		/// </summary>
		/// <param name="serverEndPoint"></param>
		public ServerSocket(IPEndPoint serverEndPoint)
		{
			this.serverEndPoint = serverEndPoint;
			settings = new Settings();
			Initialize();
		}

		/// <summary>
		/// Constructor which uses a XML settings object as configuration. This ctor is used in connection
		/// mode. Use a configuration file parameter "settings" to overwrite the endpoint with an XML
		/// specified file.
		/// </summary>
		/// <param name="serverSettings"></param>
		public ServerSocket(Settings serverSettings)
		{
			settings = serverSettings;
			Initialize();
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~ServerSocket()
		{
			Dispose(false);
		}

		/// -------------------------------------------------------------
		/// <summary>
		/// Returns true it this server socket has been disposed
		/// </summary>
		protected bool Disposed
		{
			get { return disposed; }
		}

		/// <summary>
		/// Public dispose method to call in order to remove this object from memory
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes all internal resources of this server socket
		/// </summary>
		/// <param name="disposing"></param>
		/// <remarks>
		/// After a users has been disposed, it cannot be enabled anymore
		/// </remarks>
		protected virtual void Dispose(bool disposing)
		{
			if (!Disposed)
			{
				if (disposing)
				{
					Stop();
				}
			}

			disposed = true;
		}

		/// <summary>
		/// Starts this server socket with the current dual mode setting
		/// </summary>
		public void Start()
		{
			Start(isDualMode);
		}

		/// <summary>
		/// Starts this server socket
		/// </summary>
		/// <param name="dualMode">DualMode flag controls IPv4/IPv6
		/// <code>True</code> for dual IPv4/IPv6
		/// <code>False</code> for IPv4 only</param>
		public void Start(bool dualMode)
		{
			lock (this)
			{
				if (serverSocket != null)
				{
					throw new ServerException("Server has already been started");
				}

				isDualMode = dualMode;
				EvaluateSettings();

				try
				{
					Resume();
				}
				catch (Exception ex)
				{
					throw new ServerException("Starting server in listen mode failed", ex);
				}

				sessionCheckThread.Start();
			}
		}

		/// <summary>
		/// Stops network socket
		/// </summary>
		public void Stop()
		{
			lock (this)
			{
				if (sessionCheckThread.IsAlive)
				{
					sessionCheckThread.Stop();
				}

				if (serverSocket != null)
				{
					Suspend();
				}

				sessionHandler.CheckForTimeout(TimeSpan.Zero);
			}
		}

		/// <summary>
		/// Suspends a currently active IServer listener.
		/// <exception cref="ServerException">Thrown when server is already suspended or it was never started</exception>
		/// </summary>
		/// <remarks>
		/// This method will only close the network socket and will leave the session management and all
		/// other components in a ready state. This makes it possible to reuse an IServer instance by
		/// resuming.
		/// </remarks>
		public void Suspend()
		{
			lock (this)
			{
				if (serverSocket == null)
				{
					throw new ServerException("Server is already suspended or was never started");
				}

				try
				{
					serverSocket.Close();
				}
				catch (SocketException)
				{
					/* Ignore any socket exceptions */
				}

				serverSocket = null;
			}
		}

		/// <summary>
		/// Resumes a previously suspended IServer listener
		/// </summary>
		/// <exception cref="ServerException">Thrown when server is already in resume or it was never suspended</exception>
		/// <seealso cref="ServerSocket.Suspend"/>
		public void Resume()
		{
			lock (this)
			{
				if (serverSocket != null)
				{
					throw new ServerException("Server is already resumed or was never suspended");
				}

				serverSocket = new Socket(serverEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				try
				{
					if (isDualMode)
					{
						SocketHelper.SetDualMode(serverSocket);
					}

					serverSocket.Blocking = false;
					serverSocket.Bind(serverEndPoint);
					serverSocket.Listen(listenBackLog);
					serverSocket.BeginAccept(ServerAccept, null);
				}
				catch
				{
					serverSocket.Close();
					serverSocket = null;
					throw;
				}
			}
		}

		/// <summary>
		/// Registers a packet with this server socket.
		/// </summary>
		/// <param name="packetType">type to register</param>
		/// <returns>packet registration associated with packet type</returns>
		/// <exception cref="ArgumentException"> thrown when type of xml tag does not match
		/// the packet type</exception>
		/// <seealso cref="PacketRegistration"/>
		/// <remarks>
		/// If the packet there is no difference between this and all other overloads except that
		/// it just registers a packet without a callback behavior.
		/// </remarks>
		public PacketRegistration Register(Type packetType)
		{
			return Register(new PacketRegistration(packetType));
		}

		/// <summary>
		/// Registers a packet with this server socket.
		/// </summary>
		/// <param name="packetType">type to register</param>
		/// <param name="requiresAuthentication">specifies whether this packet requires an user to be authenticated
		/// in order for the associated callback to be called</param> 
		/// <returns>packet registration associated with packet type</returns>
		/// <exception cref="ArgumentException"> thrown when type of xml tag does not match
		/// the packet type</exception>
		/// <seealso cref="PacketRegistration"/>
		/// <remarks>
		/// If the packet there is no difference between this and all other overloads except that
		/// it just registers a packet without a callback behavior.
		/// </remarks>
		public PacketRegistration Register(Type packetType, bool requiresAuthentication)
		{
			return Register(new PacketRegistration(packetType, requiresAuthentication));
		}

		/// <summary>
		/// Registers a packet with this server socket.
		/// </summary>
		/// <param name="packetType">type to register</param>
		/// <param name="callback">callback delegage to associate with this packet type
		/// user has to be authenticated in order for the callback to be called</param> 
		/// <returns>packet registration associated with packet type</returns>
		/// <exception cref="ArgumentException"> thrown when type of xml tag does not match
		/// the packet type</exception>
		/// <seealso cref="PacketRegistration"/>
		/// <seealso cref="PacketCallback"/>
		/// <seealso cref="IPacket"/>
		/// <seealso cref="IServer"/>
		public PacketRegistration Register(Type packetType, PacketCallback callback)
		{
			return Register(new PacketRegistration(packetType, callback));
		}

		/// <summary>
		/// Registers a packet with this server socket.
		/// </summary>
		/// <param name="packetType">type to register</param>
		/// <param name="callback">callback delegage to associate with this packet type
		/// user has to be authenticated in order for the callback to be called</param> 
		/// <param name="description">description of the packet</param>
		/// <returns>packet registration associated with packet type</returns>
		/// <exception cref="ArgumentException"> thrown when type of xml tag does not match
		/// the packet type</exception>
		/// <seealso cref="PacketRegistration"/>
		/// <seealso cref="PacketCallback"/>
		/// <seealso cref="IPacket"/>
		/// <seealso cref="IServer"/>
		/// <remarks>
		/// Use a different Register method to specify the requirement on whether this packet can
		/// only be accepted if a user is authenticated.
		/// </remarks>
		public PacketRegistration Register(Type packetType, PacketCallback callback, string description)
		{
			return Register(new PacketRegistration(packetType, callback, description));
		}

		/// <summary>
		/// Registers a packet with this server socket.
		/// </summary>
		/// <param name="packetType">type to register</param>
		/// <param name="requiresAuthentication">determines whether a user has to be authenticated
		/// in order for the callback to be called</param>
		/// <param name="callback">callback delegage to associate with this packet type</param> 
		/// <returns>packet registration associated with packet type</returns>
		/// <exception cref="ArgumentException"> thrown when type of xml tag does not match
		/// the packet type</exception>
		/// <seealso cref="PacketRegistration"/>
		/// <seealso cref="PacketCallback"/>
		/// <seealso cref="IPacket"/>
		/// <seealso cref="IServer"/>
		/// <remarks>
		/// Use a different Register method to specify the requirement on whether this packet can
		/// only be accepted if a user is authenticated.
		/// </remarks>
		public PacketRegistration Register(Type packetType, bool requiresAuthentication, PacketCallback callback)
		{
			return Register(new PacketRegistration(packetType, requiresAuthentication, callback));
		}

		/// <summary>
		/// Registers a packet with this server socket.
		/// </summary>
		/// <param name="packetType">type to register</param>
		/// <param name="requiresAuthentication">determines whether a user has to be authenticated
		/// in order for the callback to be called</param>
		/// <param name="callback">callback delegage to associate with this packet type</param> 
		/// <param name="description">information about this packet type</param>
		/// <returns>packet registration associated with packet type</returns>
		/// <exception cref="ArgumentException"> thrown when type of xml tag does not match
		/// the packet type</exception>
		/// <remarks>
		/// Use a different Register method to specify the requirement on whether this packet can
		/// only be accepted if a user is authenticated.
		/// </remarks>
		public PacketRegistration Register(Type packetType, bool requiresAuthentication, PacketCallback callback, 
			string description)
		{
			return Register(new PacketRegistration(packetType, requiresAuthentication, callback, description));
		}

		/// <summary>
		/// Registers a packet with this server socket.
		/// </summary>
		/// <remarks>
		/// If this type is already registered with other settings than the provided ones, then
		/// the old settings will be overwritten with the new ones. However, we allow you to
		/// initialize the packet registration instance with old settings by providing:
		/// <br/>
		/// <code>
		/// ServerSocket server;
		/// PacketRegistration registration = server.Register(packetType);
		/// server.Register(packetType, registration.RequiresAuthentication, delegate, "new description");
		/// </code>
		/// </remarks>
		/// <param name="packetRegistration">packet registration object</param>
		/// <returns>packet registration associated with packet type</returns>
		/// <exception cref="ArgumentException"> thrown when type of xml tag does not match
		/// the packet type</exception>
		/// <seealso cref="PacketRegistration"/>
		/// <seealso cref="PacketCallback"/>
		/// <seealso cref="IPacket"/>
		/// <seealso cref="IServer"/>
		public PacketRegistration Register(PacketRegistration packetRegistration)
		{
			lock (this)
			{
				PacketRegistration oldPacketRegistration;
				if (packetTypes.TryGetValue(packetRegistration.TagName, out oldPacketRegistration))
				{
					packetRegistration.RequiresAuthentication = oldPacketRegistration.RequiresAuthentication;

					if (packetRegistration.Callback == null)
					{
						packetRegistration.Callback = oldPacketRegistration.Callback;
					}

					if (packetRegistration.Description == null)
					{
						packetRegistration.Description = oldPacketRegistration.Description;
					}
				}

				packetTypes[packetRegistration.TagName] = packetRegistration;
			}

			return packetRegistration;
		}

		/// <summary>
		/// Removes a packet from this server socket.
		/// </summary>
		/// <param name="packetType">type to register</param>
		/// <exception cref="ArgumentException"> thrown when type of xml tag does not match
		/// the packet type</exception>
		/// <seealso cref="PacketRegistration"/>
		public void Unregister(Type packetType)
		{
			Unregister(new PacketRegistration(packetType));
		}

		/// <summary>
		/// Removes a packet from this server socket.
		/// </summary>
		/// <param name="xmlTagName">Name of the xml tag</param>
		/// <seealso cref="PacketRegistration"/>
		public void Unregister(string xmlTagName)
		{
			lock (this)
			{
				packetTypes.Remove(xmlTagName);
			}
		}

		/// <summary>
		/// Removes a packet from this server socket.
		/// </summary>
		/// <param name="packetRegistration">packet registration object</param>
		/// <seealso cref="PacketRegistration"/>
		public void Unregister(PacketRegistration packetRegistration)
		{
			lock (this)
			{
				packetTypes.Remove(packetRegistration.TagName);
			}
		}

		/// <summary>
		/// Enables HTML processing. (Default: disabled)
		/// </summary>
		/// <param name="configuration">HTML configuration storage for generating HTML GUIs.</param>
		/// <param name="styleSheet">HTML style sheet storage for generating HTML GUIs.</param>
		public void EnableHttp(HtmlConfiguration configuration, HtmlStyleSheet styleSheet)
		{
			htmlConfiguration = configuration;
			htmlStyleSheet = styleSheet;
			HttpEnabled = true;
		}

		/// <summary>
		/// This method allows logging on two or more log objects using a MergedLog object.
		/// </summary>
		/// <param name="importantLog">log or merged log</param>
		/// <param name="message">message</param>
		/// <seealso cref="ILog.Info"/>
		/// <seealso cref="ILog.Warn"/>
		/// <seealso cref="ILog.Error"/>
		/// <seealso cref="ILog.Fatal"/>
		public void LogImportant(ILog importantLog, string message)
		{
			var mergedLog = importantLog as MergedLog;
			if (mergedLog != null)
			{
				foreach (var log in mergedLog)
				{
					LogImportant(log, message);
				}
			}
			else
			{
				if (importantLog.Level == LogLevel.Info)
				{
					importantLog.Info(message);	
				}
				else if (importantLog.Level == LogLevel.Warn)
				{
					importantLog.Warn(message);
				}
				else if (importantLog.Level == LogLevel.Error)
				{
					importantLog.Error(message);
				}
				else
				{
					importantLog.Fatal(message);	
				}
			}
		}

		/// <summary>
		/// Validates the session object associated with a client connection object
		/// </summary>
		/// <param name="connection">client where this packet came from</param>
		/// <param name="session">session to check</param>
		/// <returns>session in either case</returns>
		/// <remarks>If the object is denied, a new session is returned otherwise
		/// the existing session is just returned.</remarks>
		public ServerSession ValidateSession(ServerConnection connection, ServerSession session)
		{
			if (connection == null)
				throw new ArgumentNullException("connection");

			if (session == null || !session.Valid)
			{
				session = sessionHandler.Create();
				connection.SetSession(session);
				sessionHandler.Assign(session, connection);
			}

			return session;
		}

		/// <summary>
		/// Determines the settings and configures the connection 
		/// </summary>
		protected virtual void EvaluateSettings()
		{
			string setting;

			lock (this)
			{
				if (serverEndPoint == null)
				{
					serverEndPoint = new IPEndPoint(IPAddress.Any, 10000);
				}

				IPAddress address;
				if (settings.TryGetValue("address", out setting) && IPAddress.TryParse(setting, out address))
				{
					serverEndPoint = new IPEndPoint(address, serverEndPoint.Port);
				}

				if (settings.TryGetValue("port", out setting))
				{
					serverEndPoint.Port = ushort.Parse(setting, NumberFormatInfo.InvariantInfo);
				}

				if (settings.TryGetValue("sessionTimeout", out setting))
				{
					sessionTimeout = TimeSpan.FromSeconds(int.Parse(setting, NumberFormatInfo.InvariantInfo));
				}

				if (settings.TryGetValue("httpEnabled", out setting))
				{
					HttpEnabled = string.Equals(setting, "True", StringComparison.OrdinalIgnoreCase);
				}
			}
		}

		/// <summary>
		/// This method is called in order to handle the authentication event
		/// </summary>
		/// <remarks>
		/// This method will fire the authentication event. If no event is defined on the application 
		/// level, the server will throw a LoginException.
		/// </remarks>
		/// <exception cref="LoginException">thrown when no authentication delegate has been set so far
		/// or the delegate chain has thrown another exception</exception>
		protected virtual void OnAuthenticate(ServerConnection connection, ServerSession session, Packet packet)
		{
			if (authenticate != null)
			{
				var stopwatch = Stopwatch.StartNew();
				try
				{
					authenticate(this, new PacketEventArgs(connection, session, packet, log));
				}
				finally
				{
					Performance.Add("ServerSocket.Authenticate", stopwatch.Elapsed);
				}
			}
			else
			{
				throw new LoginException(LoginStatus.InternalError, "No authentication delegate defined");
			}
		}

		/// <summary>
		/// This method is called when a session has logged in successfully
		/// in order to handle the log in event
		/// </summary>
		/// <remarks>
		/// This method will fire the logged in event. If no event is defined on the application 
		/// level, the session is left untouched.
		/// </remarks>
		protected virtual void OnLoggedIn(ServerConnection connection, ServerSession session, Packet packet)
		{
			if (loggedIn != null)
			{
				var stopwatch = Stopwatch.StartNew();
				try
				{
					loggedIn(this, new PacketEventArgs(connection, session, packet, log));
				}
				finally
				{
					Performance.Add("ServerSocket.LoggedIn", stopwatch.Elapsed);
				}
			}
		}

		/// <summary>
		/// This method is called when a session has reconnected successfully
		/// in order to handle the reconnected event
		/// </summary>
		/// <remarks>
		/// This method will fire the reconnected event. If no event is defined on the application 
		/// level, the session is left untouched.
		/// </remarks>
		protected virtual void OnReconnected(ServerConnection connection, ServerSession session, Packet packet)
		{
			if (reconnected != null)
			{
				var stopwatch = Stopwatch.StartNew();
				try
				{
					reconnected(this, new PacketEventArgs(connection, session, packet, log));
				}
				finally
				{
					Performance.Add("ServerSocket.Reconnected", stopwatch.Elapsed);
				}
			}
		}

		/// <summary>
		/// This method is called when a session is logging out
		/// </summary>
		protected virtual void OnLoggingOut(ServerConnection connection, ServerSession session, Packet packet)
		{
			if (loggingOut != null)
			{
				var stopwatch = Stopwatch.StartNew();
				try
				{
					loggingOut(this, new PacketEventArgs(connection, session, packet, log));
				}
				finally
				{
					Performance.Add("ServerSocket.LoggingOut", stopwatch.Elapsed);
				}
			}
		}

		/// <summary>
		/// Creates a new packet by supplying the xml tag name and a status object for this packet
		/// </summary>
		/// <param name="xml">xml to convert</param>
		/// <param name="packetRegistration">packet registration needed for authentication checks</param>
		/// <returns>created packet</returns>
		/// <exception cref="XmlParseException">thrown when packet type has not been registered</exception>
		internal Packet CreatePacket(string xml, out PacketRegistration packetRegistration)
		{
			string tagName = XmlParseHelper.GetTagName(xml);
			if (!packetTypes.TryGetValue(tagName, out packetRegistration))
			{
				log.Warn("Packet type '{0}' is not registered", tagName);
				return null;
			}

			return Packet.FromXml(packetRegistration.PacketType, xml);
		}

		/// <summary>
		/// Processes a packet and dispatches the packet to its registered callback delgate
		/// </summary>
		/// <param name="connection">connection being used</param>
		/// <param name="session">session used to handle this request</param>
		/// <param name="packet">packet to process</param>
		/// <exception cref="ServerException">thrown when there is no callback associated with this packet type</exception>
		internal void ProcessPacket(ServerConnection connection, ServerSession session, Packet packet)
		{
			if (connection != null && session != null && packet != null)
			{
				string message = string.Format("Packet type {0} has no callback defined",
					XmlParseHelper.GetTagName(packet.ToXml()));
				throw new ServerException(message);
			}
		}

		/// <summary>
		/// Returns the packet type object associated with a packet 
		/// </summary>
		/// <param name="packet">packet to evaluate</param>
		/// <returns>packe type object of supplied packet</returns>
		/// <remarks>This method might be slow</remarks>
		internal PacketRegistration GetPacketType(Packet packet)
		{
			if (packet == null)
				throw new ArgumentNullException("packet");

			Type type = packet.GetType();

			lock (this)
			{
				foreach (var packetType in packetTypes.Values)
				{
					if (packetType.PacketType == type)
						return packetType;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns an array of all registered packet types
		/// </summary>
		/// <returns>array of packet types</returns>
		internal PacketRegistration[] GetAllPacketTypes()
		{
			List<PacketRegistration> array = new List<PacketRegistration>();

			lock (this)
			{
				array.AddRange(packetTypes.Values);
			}

			array.Sort(PacketRegistrationComparer);

			return array.ToArray();
		}

		/// <summary>
		/// Compares the packets by assembly name first and then by XML tag name
		/// </summary>
		/// <param name="packet1">packet 1</param>
		/// <param name="packet2">packet 2</param>
		/// <returns>integer value: 0 if equal, 1 if packet1 is greater than packet2,
		/// -1 if packet1 is smaller than packet2.</returns>
		private static int PacketRegistrationComparer(PacketRegistration packet1, PacketRegistration packet2)
		{
			string assembly1 = packet1.AssemblyName;
			string assembly2 = packet2.AssemblyName;

			int result;

			if ((result = string.Compare(assembly1, assembly2, StringComparison.Ordinal)) == 0)
			{
				if (packet1.RequiresAuthentication == packet2.RequiresAuthentication)
				{
					result = string.Compare(packet1.TagName, packet2.TagName, StringComparison.Ordinal);
				}
				else
				{
					result = packet1.RequiresAuthentication ? 1 : -1;
				}
			}
			else
			{
				if (assembly1 == CoreAssemblyName)
				{
					return -1;
				}

				if (assembly2 == CoreAssemblyName)
				{
					return 1;
				}
			}

			return result;
		}

		/// <summary>
		/// Initializes the server socket
		/// </summary>
		private void Initialize()
		{
			sessionCheckThread = new WorkerThread(SessionCheck, TimeSpan.FromSeconds(10))
			{
				Sender = this
			};

			Register(typeof(LoginRequest), false, LoginCallback, "Authenticates the user name and password " +
			                                                     "and if valid returns the associated session id");

			Register(typeof(LogoutRequest), false, LogoutCallback, "Closes the current session and disconnects from " +
			                                                       "the server");
			Register(typeof(ConnectRequest), false, ConnectCallback, "Receives and transmits the current UTC time " +
			                                                         "stamps between client and server");
			Register(typeof(ReconnectRequest), false, ReconnectCallback, "Reconnects to the specified session and " +
			                                                             "returns the status");
			Register(typeof(Logging), false, LoggingCallback, "Reconfigures the current logging settings of the server");
			Register(typeof(Acknowledge), false, AcknowledgeCallback, "Acknowledges received packets in a " +
			                                                          "MultiRequest operation");
			Register(typeof(Ping), false, PingCallback, "Performs a keep-alive operation");
			Register(typeof(LogMessage), false, LogMessageCallback, "Logs a message on the server");
		}

		/// <summary>
		/// Accepts a client connection from a socket
		/// </summary>
		/// <param name="ar">contains the client socket object</param>
		private void ServerAccept(IAsyncResult ar)
		{
			try
			{
				Socket socket = null;

				lock (this)
				{
					if (serverSocket == null)
					{
						return;
					}

					try
					{
						socket = serverSocket.EndAccept(ar);
					}
					catch (SocketException e)
					{
						log.Error(e.Message);
						log.Debug("{0}", e);
					}

					serverSocket.BeginAccept(ServerAccept, null);
				}

				if (socket != null)
				{
					/* The accepting socket is non blocking, but we require blocking sockets. */
					socket.Blocking = true;

					log.Info("New connection from {0} established", socket.RemoteEndPoint);
					new ServerConnectionContext(this, socket).Initialize();
				}
			}
			catch (ObjectDisposedException)
			{
			}
			catch (Exception e)
			{
				log.Error(e.Message);
				log.Debug("{0}", e);
			}
		}

		/// <summary>
		/// Time handler method for checking timeout of sessions
		/// </summary>
		/// <param name="sender">object which fired this event</param>
		/// <param name="e">contains time stamps about last fire</param>
		private void SessionCheck(object sender, EventArgs e)
		{
			var stopwatch = Stopwatch.StartNew();
			sessionHandler.CheckForTimeout(sessionTimeout);
			Performance.Add("ServerSocket.SessionCheck", stopwatch.Elapsed);
		}

		/// <summary>
		/// Callback method for login request
		/// </summary>
		/// <param name="connection">client connection</param>
		/// <param name="session">server session</param>
		/// <param name="packet">packet being received</param>
		private void LoginCallback(ServerConnection connection, ServerSession session, Packet packet)
		{
			var loginRequest = (LoginRequest)packet;
			var status = LoginStatus.Success;
			string message = null;

			session = ValidateSession(connection, session);
			connection.IncreaseLoginAttempts();

			int addressKey = connection.ClientIPAddress.GetHashCode();
			int idKey = loginRequest.Id;
			DateTime now = DateTime.UtcNow;
			DateTime past = now.AddHours(-12);

			int intruderDetection = 0;
			int count;
			int i;
			lock (this)
			{
				// Remove old records
				for (count = loginAddressList.Count; (count > 0) && (loginTimestamp[0] < past); count--)
				{
					loginAddressList.RemoveAt(0);
					loginIdList.RemoveAt(0);
					loginTimestamp.RemoveAt(0);
				}

				for (i = 0; i < count; i++)
				{
					if ((loginAddressList[i] == addressKey) && (loginIdList[i] == idKey))
					{
						intruderDetection++;
					}
				}

				if (intruderDetection == 0)
				{
					loginAddressList.Add(addressKey);
					loginIdList.Add(idKey);
					loginTimestamp.Add(now);
				}
			}

			if (intruderDetection > 0)
			{
				session.Authenticated = false;
				status = LoginStatus.SecurityViolation;
				message = "The action you attempted is not permitted";
				log.Fatal("Security violation detected from {0}", connection.Client.RemoteEndPoint);
			}
			else
			{
				try
				{
					OnAuthenticate(connection, session, packet);
					session.Authenticated = true;
				}
				catch (LoginException ex)
				{
					session.Authenticated = false;
					status = ex.Status;
					message = ex.Message;
				}
				catch (Exception ex)
				{
					session.Authenticated = false;
					status = LoginStatus.InternalError;
					message = ex.Message;
				}
			}

			if (session.Authenticated)
			{
				session.SetUserName(loginRequest.UserName);
				log.Debug("Session {0} authenticated", session.SessionId);
				connection.Send(new LoginResponse(session.SessionId, status, SessionTimeout));
				OnLoggedIn(connection, session, packet);
			}
			else
			{
				if (connection.LoginAttempts > 1)
				{
					log.Warn("[{0}]: Failed to authenticate {1} times.", connection.ClientIPAddress, 
						connection.LoginAttempts);

					// Time penalty after repeated failed attempts to slow down brute force attacks
					// against the login method.
					Thread.Sleep(4000);
				}

				if (status == LoginStatus.Unknown)
				{
					status = LoginStatus.GeneralFailure;
				}

				connection.Send(new LoginResponse(status, message));
			}
		}

		/// <summary>
		/// Callback method for logout request
		/// </summary>
		/// <param name="connection">client connection</param>
		/// <param name="session">server session</param>
		/// <param name="packet">packet being received</param>
		private void LogoutCallback(ServerConnection connection, ServerSession session, Packet packet)
		{
			if (session.SessionId == null)
			{
				connection.Send(new LogoutResponse(LogoutStatus.NoSession, "Logout not possible, no session assigned"));
			}
			else if (!session.Authenticated)
			{
				connection.Send(new LogoutResponse(LogoutStatus.NotLoggedIn,
					"Logout without valid login not possible"));
				sessionHandler.Abandon(session);
			}
			else
			{
				OnLoggingOut(connection, session, packet);
				connection.Send(new LogoutResponse());
				session.Authenticated = false;
				sessionHandler.Abandon(session);
			}
		}

		/// <summary>
		/// Callback method for connect request
		/// </summary>
		/// <param name="connection">client connection</param>
		/// <param name="session">server session</param>
		/// <param name="packet">packet being received</param>
		private void ConnectCallback(ServerConnection connection, ServerSession session, Packet packet)
		{
			connection.Send(new ConnectResponse { ServerTimeStamp = DateTime.UtcNow });
		}

		/// <summary>
		/// Callback method for reconnect request
		/// </summary>
		/// <param name="connection">client connection</param>
		/// <param name="session">server session</param>
		/// <param name="packet">packet being received</param>
		private void ReconnectCallback(ServerConnection connection, ServerSession session, Packet packet)
		{
			var reconnectRequest = (ReconnectRequest)packet;
			if (session.SessionId == reconnectRequest.SessionId)
			{
				connection.Send(new ReconnectResponse(session.SessionId, ReconnectStatus.Success));
			}
			else
			{
				if (string.IsNullOrEmpty(reconnectRequest.SessionId))
				{
					connection.Send(new ReconnectResponse(ReconnectStatus.NoSession, "No SessionId specified"));
				}
				else
				{
					var associatedConnection = connection.context ?? connection;
					var oldSession = sessionHandler.Request(reconnectRequest.SessionId, associatedConnection);
					if (oldSession == null)
					{
						connection.Send(new ReconnectResponse(ReconnectStatus.UnknownSession,
							"The specified SessionId is not valid"));

						log.Info("[{0}]: Reconnect failed with unknown SessionId {1}", connection.ClientIPAddress, 
							reconnectRequest.SessionId);
					}
					else
					{
						connection.SetSession(oldSession);
						sessionHandler.Abandon(session);

						OnReconnected(connection, oldSession, packet);
						connection.Send(new ReconnectResponse(oldSession.SessionId, ReconnectStatus.Success));
					}
				}
			}
		}

		/// <summary>
		/// Callback method for logging request
		/// </summary>
		/// <param name="connection">client connection</param>
		/// <param name="session">server session</param>
		/// <param name="packet">packet being received</param>
		private void LoggingCallback(ServerConnection connection, ServerSession session, Packet packet)
		{
			var logging = (Logging)packet;
			LogImportant(log, string.Format("Changing log settings to {0} level", logging.Level));
			log.Level = logging.Level;
		}

		/// <summary>
		/// Callback method for acknowledge request
		/// </summary>
		/// <param name="connection">client connection</param>
		/// <param name="session">server session</param>
		/// <param name="packet">packet being received</param>
		private static void AcknowledgeCallback(ServerConnection connection, ServerSession session, Packet packet)
		{
			var acknowledge = (Acknowledge)packet;
			int id = acknowledge.Id;
			connection.AddAcknowledge(id);
		}

		/// <summary>
		/// Callback method for ping request
		/// </summary>
		/// <param name="connection">client connection</param>
		/// <param name="session">server session</param>
		/// <param name="packet">packet being received</param>
		private static void PingCallback(ServerConnection connection, ServerSession session, Packet packet)
		{
		}

		/// <summary>
		/// Callback method for log message request
		/// </summary>
		/// <param name="connection">client connection</param>
		/// <param name="session">server session</param>
		/// <param name="packet">packet being received</param>
		private void LogMessageCallback(ServerConnection connection, ServerSession session, Packet packet)
		{
			var logMessage = (LogMessage)packet;
			string message = string.Format("{0}\t{1}\t{2}\t{3}", logMessage.Timestamp.ToLocalTime(), 
				logMessage.Type, logMessage.Method, logMessage.Message);
			switch (logMessage.Type)
			{
				case "DEBUG":
					log.Debug("[{0}]:\r\n{1}", connection.ClientIPAddress, message);
					break;

				case "INFO":
					log.Info("[{0}]:\r\n{1}", connection.ClientIPAddress, message);
					break;

				case "WARN":
					log.Warn("[{0}]:\r\n{1}", connection.ClientIPAddress, message);
					break;

				case "ERROR":
					log.Error("[{0}]:\r\n{1}", connection.ClientIPAddress, message);
					break;

				case "FATAL":
					log.Fatal("[{0}]:\r\n{1}", connection.ClientIPAddress, message);
					break;

				default:
					log.Error("[{0}]: Received invalid LogMessage packet.\r\n{1}", 
						connection.ClientIPAddress, message);
					break;
			}
		}
	}
}
