using System;
using System.Net.Sockets;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Log;

namespace SoldeNex.Net.SRS
{
	/// <summary>
	/// The interface for SRS client.
	/// </summary>
	public interface ISRSClient : ILogger, IDisposable
	{
		/// <summary>
		/// Version string.
		/// </summary>
		string Version { get; }

		/// <summary>
		/// Primary server URL.
		/// </summary>
		string PrimaryServer { get; }

		/// <summary>
		/// Backup server URL.
		/// </summary>
		string BackupServer { get; }

		/// <summary>
		/// Operation timeout to call method with short execution time.
		/// </summary>
		TimeSpan ShortCallTimeout { get; set; }

		/// <summary>
		/// Operation timeout to call method with longer execution time.
		/// </summary>
		TimeSpan LongCallTimeout { get; set; }

		/// <summary>
		/// Checks if server is alive.
		/// </summary>
		bool IsAlive { get; }
		
		/// <summary>
		/// Checks whether server is a backup server.
		/// </summary>
		bool IsBackup { get; }

		/// <summary>
		/// If true, history changes are handled on <see cref="Create"/> and <see cref="Update"/> methods.
		/// </summary>
		bool IsHistoryHandledAutomatically { get; set; }

		/// <summary>
		/// Checks whether the client is logged in.
		/// </summary>
		bool LoggedIn { get; }
		
		/// <summary>
		/// Session ID.
		/// </summary>
		string SessionId { get; }
		
		/// <summary>
		/// User name.
		/// </summary>
		string UserName { get; }
		
		/// <summary>
		/// Clear text user password.
		/// </summary>
		string Password { get; }
		
		/// <summary>
		/// Encrypted user password.
		/// </summary>
		string EncryptedPassword { get; }

		/// <summary>
		/// Server version string.
		/// </summary>
		string ServerVersion { get; }

		/// <summary>
		/// Server date and time.
		/// </summary>
		DateTime ServerTime { get; }

		/// <summary>
		/// Configuration object paths monitored for repository updates.
		/// </summary>
		UpdatePathCollection UpdatePaths { get; }

		/// <summary>
		/// Frequency of repository events polling.
		/// </summary>
		TimeSpan UpdateInterval { get; set; }

		/// <summary>
		/// Raised when the client connects; SRSClient re-registers its update paths at that point.
		/// </summary>
		event EventHandler Connected;
		event EventHandler Disconnected;

		event ConfigObjectEventHandler ObjectUpdated;

		/// <summary>
		/// Behaviour of these two methods comes from the base client and is not defined in this
		/// interface.
		/// </summary>
		void LoadBalance();
		void SwitchOver();

		void Login(string srsUserName, string srsPassword);
		/// <summary>
		/// With isPasswordEncrypted true, the given password is taken as already encrypted.
		/// </summary>
		void Login(string srsUserName, string srsPassword, bool isPasswordEncrypted);
		void Logout();

		/// <summary>
		/// Returns false when the server rejects the change; a null password throws
		/// ArgumentNullException.
		/// </summary>
		bool ChangePassword(string oldPassword, string newPassword);
		ConfigObject Get(string objectName);
		ConfigObject GetSpecific(string objectName, string[] propertyNames);
		AccessLevel GetAccess(string pathOrName);
		/// <summary>
		/// Returns null rather than an empty array when the server gives no list.
		/// </summary>
		ConfigObject[] GetList(string byName, string notByName, ObjectType byType);
		ConfigObject[] GetList(string byName, string notByName, ObjectType byType, string[] propertyNames);
		ConfigObject[] GetList(string byName, string notByName, ObjectType byType, string propertyName, string valueLike);
		ConfigObject[] GetList(string byName, string notByName, ObjectType byType, string propertyName, string valueLike, string[] propertyNames);
		ObjectCount CountObjects(string byName, string notByName, ObjectType byType, string propertyName, string valueLike);
		/// <summary>
		/// Name and Type must be set; Unknown and Deleted types are rejected.
		/// </summary>
		bool Create(ConfigObject configObject);
		bool Move(string oldObjectName, string newObjectName);
		bool Update(ConfigObject configObject);
		bool Delete(ConfigObject configObject);
		bool Delete(string objectName);

		/// <summary>
		/// Forgets received updates so the same changes are not delivered again.
		/// </summary>
		void ClearObjectUpdates();
		void ClearUpdatePaths();
		void AddUpdatePaths(string[] paths);
		/// <summary>
		/// Returns a ConfigObject taken from the updates received since the last call.
		/// </summary>
		ConfigObject ReceiveObjectUpdates();

		bool RegisterService(string service, int extra);
		void UnregisterService(string service);

		string[] GenesysLookup(string objectType, string query, string format);
		int GenesysUpdate(string objectType, int objectDbid, string[] updates);

		int ExecuteNonQuery(string command);
		object[][] ExecuteQuery(string command);
	}
}
