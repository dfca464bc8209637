using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using SoldeNex.Net.Core.Log;

namespace SoldeNex.Net.SRS
{
	/// <summary>
	/// Base class for WebServices.
	/// Handles switchover and session management.
	/// </summary>
	public abstract class WebServiceClient : ILogger, IDisposable
	{
		internal const string version = "1.0.1";

		public const int DefaultPort = 8110;

		private ILog log = NullLog.Instance;
		private event EventHandler connected;
		private event EventHandler disconnected;

		private string	primaryServer;
		private string	backupServer;
		private bool	isBackup;

		private ConfigService config;

		private bool loggedIn;
		private string session;
		private string userName;
		private string password;
		private string encryptedPassword;

		private bool disposed;

		private int shortCallTimeout  =  6 * 1000;   // 6 seconds
		private int longCallTimeout   = 60 * 1000;   // 1 minute


		/// <summary>Constructor with primary server address</summary>
		protected WebServiceClient(string server)
			: this(server, null) {
		}

		/// <summary>Constructor with primary and backup server addresses</summary>
		protected WebServiceClient(string primaryServer, string backupServer) {
			this.primaryServer = GenerateUri(primaryServer);
			this.backupServer = GenerateUri(backupServer);
		}

		/// <summary>Constructor with server address list</summary>
		protected WebServiceClient(string[] serverArray) {
			if (serverArray == null) {
				throw new ArgumentNullException("serverArray");
			}

			if (serverArray.Length == 0) {
				throw new ArgumentException("Parameter must contain at least 1 server", "serverArray");
			}

			primaryServer = GenerateUri(serverArray[0]);

			if (serverArray.Length >= 2) {
				backupServer = GenerateUri(serverArray[1]);
			}
		}

		public virtual ILog Log {
			get { return log; }
			set { log = (value == null) ? NullLog.Instance : value; }
		}

		/// <summary>Occurs when the connection to SRS switches to be online</summary>
		public event EventHandler Connected {
			add    { connected += value; }
			remove { connected -= value; }
		}

		/// <summary>Occurs when the connection to SRS switches to be offline</summary>
		public event EventHandler Disconnected {
			add    { disconnected += value; }
			remove { disconnected -= value; }
		}

		/// <summary>Client driver version</summary>
		public string Version {
			get { return version; }
		}

		/// <summary>Primary Server as specified in constructor</summary>
		public string PrimaryServer {
			get { return primaryServer; }
		}

		/// <summary>Backup Server as specified in constructor</summary>
		public string BackupServer {
			get { return backupServer; }
		}

		/// <summary>Timeout for Web Service calls (1 second ... 1 hour)</summary>
		public TimeSpan ShortCallTimeout {
			get { return TimeSpan.FromMilliseconds(shortCallTimeout); }
			set {
				if (value < TimeSpan.FromSeconds(1)) {
					throw new ArgumentException("The timeout cannot be set to a value below 1 second", "value");
				}
				if (value > TimeSpan.FromHours(1)) {
					throw new ArgumentException("The timeout cannot be set to a value above 1 hour", "value");
				}
				shortCallTimeout = (int) value.TotalMilliseconds;
			}
		}

		/// <summary>Timeout for long-running calls (1 second ... 1 hour)</summary>
		public TimeSpan LongCallTimeout {
			get { return TimeSpan.FromMilliseconds(longCallTimeout); }
			set {
				if (value < TimeSpan.FromSeconds(1)) {
					throw new ArgumentException("The timeout cannot be set to a value below 1 second", "value");
				}
				if (value > TimeSpan.FromHours(1)) {
					throw new ArgumentException("The timeout cannot be set to a value above 1 hour", "value");
				}
				longCallTimeout = (int) value.TotalMilliseconds;
			}
		}

		/// <summary>Returns True if there's an active connection to an SRS Server</summary>
		public bool IsAlive {
			get { return this.config != null; }
		}

		/// <summary>Returns True if client is (or was last) connected to the backup server</summary>
		public bool IsBackup {
			get { return isBackup; }
		}

		/// <summary>Returns True if a call to Login has succeeded</summary>
		public bool LoggedIn {
			get { return loggedIn; }
		}

		/// <summary>Session ID returned by the server on login</summary>
		public string SessionId {
			get { return session; }
		}

		/// <summary>Value passed to Login for the User Name field</summary>
		public string UserName {
			get { return userName; }
		}

		/// <summary>Value passed to Login for the Password field</summary>
		public string Password {
			get { return password; }
		}

		/// <summary>MD5 hashed password</summary>
		public string EncryptedPassword {
			get { return encryptedPassword; }
		}

		/// <summary>Returns the version of the connected SRS (as a string)</summary>
		public string ServerVersion {
			get { return (string) CallWebService(false, false, () => ConfigService.GetServerVersion()); }
		}

		/// <summary>Returns the time of the connected SRS (in local time)</summary>
		public DateTime ServerTime {
			get { return (DateTime) CallWebService(false, false, () => ConfigService.GetServerTime()); }
		}

		internal ConfigService ConfigService {
			get { return config; }
		}


		protected bool Disposed {
			get { return disposed; }
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) {
			if (!disposed) {
				if (disposing) {
					Logout();
				}
			}
			disposed = true;
		}


		public void LoadBalance() {
			if (backupServer == null) {
				throw new SRSException("LoadBalance is not available without a BackupServerUri");
			}
			Random r = new Random();
			if (r.Next(100) >= 50) {
				SwitchOver();
			}
		}

		public void SwitchOver() {
			if (backupServer == null) {
				throw new SRSException("SwitchOver is not available without a BackupServerUri");
			}
			lock (this) {
				Logout();
				isBackup = !isBackup;
			}
			if (isBackup) {
				log.Info("Switching to BACKUP");
			}
			else {
				log.Info("Switching to PRIMARY");
			}
		}


		public void Login(string srsUserName, string srsPassword) {
			Login(srsUserName, srsPassword, false);
		}

		public void Login(string srsUserName, string srsPassword, bool isPasswordEncrypted) {
			if (srsUserName == null) {
				throw new ArgumentNullException("srsUserName");
			}
			if (srsPassword == null) {
				throw new ArgumentNullException("srsPassword");
			}
			lock (this) {
				if (loggedIn) {
					throw new SRSException("Already logged in");
				}
				userName = srsUserName;
				if (isPasswordEncrypted) {
					password = "<unknown>";
					encryptedPassword = srsPassword;
				}
				else {
					password = srsPassword;
					encryptedPassword = EncryptPassword(srsPassword);
				}
				loggedIn = true;
				try {
					CallWebService(true, false, () => { ConfigService.ClearUpdates(session); return null; });
				}
				catch {
					Logout();
					throw;
				}
			}
		}

		public void Logout() {
			lock (this) {
				userName = null;
				password = null;
				encryptedPassword = null;
				loggedIn = false;

				if (config != null) {
					try {
						if (session != null) {
							log.Info("Logging out session");
							try {
								config.Logout(session);
							}
							catch (System.Net.WebException ex) {
								log.Error(ex.Message);
								log.Debug("{0}", ex);
							}
							catch (System.Web.Services.Protocols.SoapException ex) {
								Exception inner = ex.InnerException ?? ex;
								log.Error(inner.Message);
								log.Debug("{0}", inner);
							}
						}
						session = null;
						config.Dispose();
					}
					catch {
					}
					config = null;
				}
			}
		}


		internal object CallWebService(bool requiresSession, bool longCall, WebServiceCallback webServiceMethod) {
			// check if client is logged in
			if (requiresSession && !loggedIn) {
				throw new SRSException("Remote call requires a valid session returned from a Login request");
			}

			for (int retry = 2; retry-- > 0; ) {

				//Check if we need a Login based on if we are logged in and if we have a valid connection
				EnsureValidService(requiresSession);

				try {
					config.Timeout = longCall ? longCallTimeout : shortCallTimeout;
					return webServiceMethod();
				}
				catch (System.Net.WebException ex) {
					config.Dispose();
					config = null;
					session = null;    // the service restarted

					log.Error(ex.Message);

					OnDisconnected();

					if (retry == 0) {
						Log.Error("Failed to call SRS ({0}.{1})", webServiceMethod.Method.DeclaringType.Name, webServiceMethod.Method.Name);
						Log.Error(ex.ToString());
						throw;
					}
				}
				catch (System.Web.Services.Protocols.SoapException ex) {
					string message = ex.Message;
					int index      = message.IndexOf('-');
					log.Error(message);

					// Translate SRS exceptions
					if (index > 0 && message.StartsWith(" **** ", StringComparison.Ordinal)) {
						string exceptionType    = message.Substring(6, index - 6 - 1);
						string exceptionMessage = message.Substring(index + 2);
						switch (exceptionType) {
							case "System.Data.DuplicateNameException":
								break;
							case "System.Security.SecurityException":
								if (exceptionMessage == "SessionID is not valid") {
									// we should log in again (maybe the SRS restarted)
									if (retry > 0) {
										config.Dispose();
										config  = null;
										session = null;
										OnDisconnected();
										continue;
									}
									throw new SRSException("The session is no more valid");
								}
								break;
							case "System.IO.FileNotFoundException":
								throw new SRSException("The specified file was not found");
						}

						throw new SRSException(exceptionMessage);
					}

					if (retry == 0) {
						throw new SRSException(message, ex);
					}
				}
			}
			return null;
		}


		protected static string EncryptPassword(string password) {
			using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider()) {
				return Convert.ToBase64String(md5.ComputeHash(Encoding.Unicode.GetBytes(password)));
			}
		}

		protected virtual void OnConnected() {
			if (connected != null) {
				connected(this, EventArgs.Empty);
			}
		}

		protected virtual void OnDisconnected() {
			if (disconnected != null) {
				disconnected(this, EventArgs.Empty);
			}
		}


		private void EnsureValidService(bool requiresSession) {
			bool notify = false;

			// Lazy creation of ConfigService
			lock (this) {
				if (config == null) {
					ConfigService newService = null;
					for (int retry = 2; retry-- > 0; ) {
						newService = new ConfigService(isBackup ? BackupServer : PrimaryServer);
						try {
							// Login as necessary
							if (requiresSession) {
								session = newService.LoginMD5(userName, encryptedPassword);
							}
							else {
								// The ConfigService is stateless, so we just check if we are connected
								newService.GetServerVersion();
							}
							break;
						}
						catch (System.Net.WebException ex) {
							newService.Dispose();
							newService = null;
							log.Error(ex.Message);
							if (BackupServer != null) {
								isBackup = !isBackup;
								log.Info("Switching to {0}", isBackup ? "BACKUP" : "PRIMARY");
							}
							if (retry == 0) {
								Log.Error("Failed to establish a connection to SRS");
								Log.Error(ex.ToString());
								throw;
							}
						}
					}
					if (requiresSession && string.IsNullOrEmpty(session)) {
						string message = string.Format("Login for user '{0}' rejected", userName);
						session = null;
						throw new SRSException(message);
					}
					this.config = newService;
					notify = true;
				}
			}

			// after the lock, notify outside just in case the callbacks are doing any CallWebService
			if (notify) {
				log.Info("Session established");
				OnConnected();
			}
		}


		private static string GenerateUri(string server) {
			if (server == null) {
				return null;
			}

			if (server.Contains("//")) {
				return server;
			}

			// an IPv6 literal without port
			if (server.IndexOf(':') != server.LastIndexOf(':') && !server.StartsWith("[", StringComparison.Ordinal)) {
				return string.Format("http://[{0}]:{1}/config", server, DefaultPort);
			}

			if (server.IndexOf(':') > 0) {
				return string.Format("http://{0}/config", server);
			}

			return string.Format("http://{0}:{1}/config", server, DefaultPort);
		}
	}
}
