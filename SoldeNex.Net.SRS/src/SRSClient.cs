using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

using SoldeNex.Net;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Log;

namespace SoldeNex.Net.SRS
{
	/// <summary>
	/// The SRS Client main class.
	/// </summary>
	public class SRSClient : WebServiceClient, ISRSClient
	{
		/// <summary>
		/// Created in every constructor through Initialize, so it is non-null until Dispose sets it
		/// to null; members that forward to it fail after disposal.
		/// </summary>
		private UpdateManager updateManager;
		/// <summary>
		/// Configuration object paths monitored for repository updates.
		/// </summary>
		public UpdatePathCollection UpdatePaths
		{
			// The same collection OnConnected copies and re-registers after a reconnect.
			get { return updateManager.UpdatePaths; }
		}

		/// <summary>
		/// Frequency of repository events polling.
		/// </summary>
		public TimeSpan UpdateInterval
		{
			get { return updateManager.UpdateInterval; }
			set	{ updateManager.UpdateInterval = value; }
		}

		/// <summary>
		/// Read by Create and Update only; when true they write the "history" property before
		/// sending and clear the local history afterwards.
		/// </summary>
		private bool isHistoryHandledAutomatically = true;
		/// <summary>
		/// Sets how object history changes are handled by this client.
		/// </summary>
		/// <value>
		/// If true, history changes are handled on <see cref="Create"/> and <see cref="Update"/> methods.
		/// </value>
		/// <remarks>
		/// <para>
		/// Default value is true to ensure history updates are stored.
		/// </para>
		/// </remarks>
		public bool IsHistoryHandledAutomatically
		{
			get { return isHistoryHandledAutomatically; }
			set { isHistoryHandledAutomatically = value; }
		}

		/// <summary>
		/// Handlers are attached to the update manager, so they are raised only while it is
		/// running.
		/// </summary>
		public event ConfigObjectEventHandler ObjectUpdated 
		{ 
			add { updateManager.ObjectUpdated += value; } 
			remove { updateManager.ObjectUpdated -= value; } 
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="server">Server URL</param>
		public SRSClient(string server) 
			: base(server, null)
		{
			// Update polling starts immediately, before the caller has logged in or added paths.
			Initialize(true);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="primaryServer">Primary server URL</param>
		/// <param name="backupServer">Backup server URL</param>
		public SRSClient(string primaryServer, string backupServer) 
			: base(primaryServer, backupServer)
		{
			Initialize(true);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="serverArray">Server URLs</param>
		public SRSClient(string[] serverArray) 
			: base(serverArray)
		{
			Initialize(true);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="serverArray">Server URLs</param>
		/// <param name="enableUpdateManager">Enables receiving repository update events</param>
		public SRSClient(string[] serverArray, bool enableUpdateManager) 
			: base(serverArray)
		{
			// With false the update manager still exists, so UpdatePaths, Log and event
			// subscription keep working, but it is never started.
			Initialize(enableUpdateManager);
		}

		/// <summary>
		/// The update manager is stopped before base disposal so polling does not call into a
		/// client that is being torn down.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(updateManager != null)
			{
				// Stop is called only on a running manager, which covers clients built with
				// enableUpdateManager set to false.
				if(updateManager.IsAlive)
				{
					updateManager.Stop();
				}

				updateManager = null;
			}

			base.Dispose(disposing);
		}

        /// <summary>
        /// Assigns log manager for the client.
        /// </summary>
        /// <value>Log component for the client operations.</value>
        public override ILog Log 
		{
			get { return base.Log; }
			set 
			{ 
				base.Log = value; 
				// Keeps the update manager writing to the same log as the client; this setter must
				// not run after Dispose, when the manager is null.
				updateManager.Log = value;
			}
		}

		private void Initialize(bool enableUpdateManager)
		{
			updateManager = new UpdateManager(this);

			if(enableUpdateManager)
			{
				updateManager.Start();
			}
		}

		/// <summary>
		/// Shared empty array passed to Create when an object is created first and filled by a
		/// later Update.
		/// </summary>
		public static readonly Property[] NoProperties = new Property[0];

		/// <summary>
		/// Updates the login password.
		/// </summary>
		/// <param name="oldPassword">User's old password.</param>
		/// <param name="newPassword">User's new password.</param>
		/// <returns>True if password updated, false otherwise.</returns>
		public bool ChangePassword(string oldPassword, string newPassword)
		{
			if(oldPassword == null)
			{
				throw new ArgumentNullException("oldPassword");
			}

			if(newPassword == null)
			{
				throw new ArgumentNullException("newPassword");
			}

			// Both passwords are encrypted before the call, so only encrypted values reach the
			// service.
			string encryptedOldPassword = EncryptPassword(oldPassword);
			string encryptedNewPassword = EncryptPassword(newPassword);

			// The first two CallWebService flags are true and false here as in the other reads;
			// writes, moves, deletes, lists and queries pass true and true.
			return (bool)CallWebService(true, false,
				new WebServiceCallback(delegate()
				{
					return ConfigService.ChangePassword(
						SessionId,
						encryptedOldPassword,
						encryptedNewPassword);
				})
			);
		}

		/// <summary>
		/// Gets the configuration object with all available properties.
		/// </summary>
		/// <param name="objectName">The configuration object within the repository to get.</param>
		/// <returns>A configuration object or a null reference if not available.</returns>
		public ConfigObject Get(string objectName)
		{
			return (ConfigObject)CallWebService(true, false,
				new WebServiceCallback(delegate()
				{
					// The local clock is sent as the request time, not ServerTime.
					return ConfigService.Get(
						SessionId, 
						DateTime.Now, 
						objectName);
				})
			);
		}

		/// <summary>
		/// Gets a configuration object with specified properties only.
		/// </summary>
		/// <param name="objectName">The configuration object within the repository to get.</param>
		/// <param name="propertyNames">Properties of the configuration object to get.</param>
		/// <returns>A configuration object or a null reference if not available.</returns>
		public ConfigObject GetSpecific(string objectName, string[] propertyNames)
		{
			return (ConfigObject)CallWebService(true, false,
				new WebServiceCallback(delegate()
				{
					return ConfigService.GetSpecific(
						SessionId, 
						DateTime.Now, 
						objectName, 
						propertyNames);
				})
			);
		}

		/// <summary>
		/// Gets access level of the specified configuration object.
		/// </summary>
		/// <param name="pathOrName">The configuration object within the repository to check.</param>
		/// <returns>An access level of the specified configuration object.</returns>
		public AccessLevel GetAccess(string pathOrName)
		{
			return (AccessLevel)CallWebService(true, false,
				new WebServiceCallback(delegate()
				{
					return ConfigService.GetAccess(SessionId, pathOrName);
				})
			);
		}

		/// <summary>
		/// Gets configuration object list from repository including all properties.
		/// </summary>
		/// <param name="byName">Specifies begining part of objects names to look for.</param>
		/// <param name="notByName">Specifies begining part of objects names to not look for.</param> 
		/// <param name="byType">The configuration object types to look for.</param>
		/// <returns>An array of configuration objects or a null reference if not available.</returns>
		public ConfigObject[] GetList(string byName, string notByName, ObjectType byType)
		{
			// Empty strings for propertyName and valueLike, and null for propertyNames, ask for
			// every object with all its properties.
			return GetListFast(
				byName, notByName, byType, 
				"", "", null);
		}

		/// <summary>
		/// Gets configuration object list from repository including selected properties.
		/// </summary>
		/// <param name="byName">Specifies begining part of objects names to look for.</param>
		/// <param name="notByName">Specifies begining part of objects names to not look for.</param> 
		/// <param name="byType">The configuration object types to look for.</param>
		/// <param name="propertyNames">
		/// The list if property names for the configuration objects to get from repository.
		/// </param>
		/// <returns>An array of configuration objects or a null reference if not available.</returns>
		/// <remarks>
		/// Set propertyNames to null value if all configuration object
		/// properties must be returned from repository with the list.
		/// </remarks>
		public ConfigObject[] GetList(string byName, string notByName, ObjectType byType,
			string[] propertyNames)
		{
			return GetListFast(
				byName, notByName, byType, 
				"", "", propertyNames);
		}

		/// <summary>
		/// Gets selected configuration object list from repository including all properties.
		/// </summary>
		/// <param name="byName">Specifies begining part of objects names to look for.</param>
		/// <param name="notByName">Specifies begining part of objects names to not look for.</param> 
		/// <param name="byType">The configuration object types to look for.</param>
		/// <param name="propertyName">The property name to look for.</param>
		/// <param name="valueLike">The property value to look for within objects of List type.</param>
		/// <returns>An array of configuration objects or a null reference if not available.</returns>
		public ConfigObject[] GetList(string byName, string notByName, ObjectType byType,
			string propertyName, string valueLike)
		{
			return GetListFast(
				byName, notByName, byType, 
				propertyName, valueLike, null);
		}

		/// <summary>
		/// Gets selected configuration object list from repository.
		/// </summary>
		/// <param name="byName">Specifies begining part of objects names to look for.</param>
		/// <param name="notByName">Specifies begining part of objects names to not look for.</param> 
		/// <param name="byType">The configuration object types to look for.</param>
		/// <param name="propertyName">The property name to look for.</param>
		/// <param name="valueLike">The property value to look for within objects of List type.</param>
		/// <param name="propertyNames">The list if property names for the configuration objects 
		/// to get from repository.</param>
		/// <returns>An array of configuration objects or a null reference if not available.</returns>
		public ConfigObject[] GetList(string byName, string notByName, ObjectType byType,
			string propertyName, string valueLike, string[] propertyNames)
		{
			return GetListFast(
				byName, notByName, byType, 
				propertyName, valueLike, propertyNames);
		}

		/// <summary>
		/// Gets objects count by given conditions.
		/// </summary>
		/// <param name="byName">Specifies begining part of objects names to look for.</param>
		/// <param name="notByName">Specifies begining part of objects names to not look for.</param> 
		/// <param name="byType">The configuration object types to look for.</param>
		/// <param name="propertyName">The property name to look for.</param>
		/// <param name="valueLike">The property value to look for within objects of List type.</param>
		public ObjectCount CountObjects(string byName, string notByName, ObjectType byType,
			string propertyName, string valueLike)
		{
			Object e = CallWebService(true, false,
				new WebServiceCallback(delegate()
				{
					return ConfigService.GetCount(
						SessionId,
						byName, 
						notByName,
						(int)byType, 
						propertyName,
						valueLike);
				})
			);

			// The service returns an int array that ObjectCount interprets; a null result reaches
			// the ObjectCount constructor unchanged.
			return new ObjectCount((int[])e);
		}

		/// <summary>
		/// Creates a configuration object from a given object set.
		/// </summary>
		/// <param name="configObject">
		/// An object to create within the repository.
		/// </param>
		/// <returns>True if operation succeeds, false otherwise.</returns>
		/// <remarks>
		/// <para>
		/// ConfigObject properties Name and Type must be specified to create an object.
		/// </para>
		/// </remarks>
		public bool Create(ConfigObject configObject)
		{
			TestValidity(configObject);

			// History is added only for changed objects, and before the properties are collected,
			// so the "history" property travels in the same call.
			if(isHistoryHandledAutomatically && configObject.Changed)
			{
				configObject["history"] = 
					configObject.History.CreateUpdatedHistory(UserName);
			}

			bool result;
			// A non-enabled object is created empty first and then given its status and properties
			// by Update, because Create sends no status.
			if(configObject.Status == ObjectStatus.Enabled)
			{
				result = Create(configObject.Name, configObject.Type, 
					configObject.GetProperties());
			}
			else
			{
				result = Create(configObject.Name, configObject.Type, 
					NoProperties);

				// The follow-up Update runs only if creation succeeded; a failed Update leaves an
				// empty object on the server and returns false.
				if(result)
				{
					result = Update(configObject.Name, configObject.Type, 
						configObject.Status, configObject.GetProperties());
				}
			}

			// Local history is cleared whatever the result, so a failed save does not resend the
			// same history entries later.
			if(isHistoryHandledAutomatically)
			{
				configObject.History.Clear();
			}

			return result;
		}

		/// <summary>
		/// Renames, moves or re-parents an object.
		/// </summary>
		/// <param name="oldObjectName">Path/name of the object to rename.</param>
		/// <param name="newObjectName">New path/name of the object.</param>
		/// <returns>True if operation succeeds, false otherwise.</returns>
		public bool Move(string oldObjectName, string newObjectName)
		{
			return (bool)CallWebService(true, true,
				new WebServiceCallback(delegate()
				{
					return ConfigService.Move(
						SessionId, 
						oldObjectName, 
						newObjectName);
				})
			);
		}

		/// <summary>
		/// Modifies configuration object.
		/// </summary>
		/// <param name="configObject">Configuration object to update.</param>
		/// <returns>True if operation succeeds, false otherwise.</returns>
		/// <remarks>
		/// <para>
		/// ConfigObject properties Name and Type must be specified to update an object.
		/// </para>
		/// </remarks>
		public bool Update(ConfigObject configObject)
		{
			TestValidity(configObject);

			if(isHistoryHandledAutomatically && configObject.Changed)
			{
				configObject["history"] = 
					configObject.History.CreateUpdatedHistory(UserName);
			}

			// Status is sent as its integer value, so Disabled is 0 and Enabled is 1 on the wire.
			bool result = Update(
				configObject.Name, configObject.Type, 
				configObject.Status, configObject.GetProperties());

			if(isHistoryHandledAutomatically)
			{
				configObject.History.Clear();
			}

			return result;
		}

		/// <summary>
		/// Deletes configuration object from repository.
		/// </summary>
		/// <param name="configObject">Configuration object to delete.</param>
		/// <returns>True if operation succeeds, false otherwise.</returns>
		public bool Delete(ConfigObject configObject)
		{
			TestValidity(configObject);
			// Only the name is used; validity is checked first so a null, untyped or unnamed
			// object throws instead of calling the service.
			return Delete(configObject.Name);
		}

		/// <summary>
		/// Deletes configuration object from repository.
		/// </summary>
		/// <param name="objectName">Configuration object to delete.</param>
		/// <returns>True if operation succeeds, false otherwise.</returns>
		public bool Delete(string objectName)
		{
			return (bool)CallWebService(true, true,
				new WebServiceCallback(delegate()
				{
					return ConfigService.Delete(
						SessionId, 
						objectName);
				})
			);
		}

		/// <summary>
		/// Clears received objects history to avoid sending the same upadtes.
		/// </summary>
		public void ClearObjectUpdates()
		{
			updateManager.ClearObjectUpdates();
		}

		/// <summary>
		/// Clear configuration object paths to monitor repository updates for.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The method clears all configuration object paths
		/// to monitor repository updates for. 
		/// </para>
		/// </remarks>
		public void ClearUpdatePaths()
		{
			updateManager.ClearUpdatePaths();
		}

		/// <summary>
		/// Adds a set of configuration object paths to monitor repository updates for.
		/// </summary>
		/// <param name="paths">String array of object paths/names to monitor for updates.</param>
		/// <remarks>
		/// <para>
		/// The method adds a set of configuration object paths
		/// to monitor repository updates for. 
		/// </para>
		/// </remarks>
		public void AddUpdatePaths(string[] paths)
		{
			updateManager.AddUpdatePaths(paths);
		}
		
		/// <summary>
		/// Checks repository to get the objects updated since last Receive call.
		/// </summary>
		/// <returns>Received configuration object.</returns>
		public ConfigObject ReceiveObjectUpdates()
		{
			return updateManager.ReceiveObjectUpdates();
		}

		/// <summary>
		/// Registers this service with a solution management service.
		/// </summary>
		/// <param name="service">The name to under which to attempt registration.</param>
		/// <param name="extra">Extra data.</param>
		/// <returns>True if service registration succeeds, false otherwise.</returns>
		public bool RegisterService(string service, int extra)
		{
			return (bool)CallWebService(true, false,
				new WebServiceCallback(delegate()
				{
					return ConfigService.RegisterService(SessionId, service, extra);
				})
			);
		}

		/// <summary>
		/// Unregisters this service with a solution management service.
		/// </summary>
		/// <param name="service">The name to under which to attempt registration.</param>
		public void UnregisterService(string service)
		{
			CallWebService(true, false, new WebServiceCallback(delegate()
			{
				ConfigService.UnregisterService(SessionId, service);
				// The delegate must return an object, so null stands for no result.
				return null;
			}));
		}

		/// <summary>
		/// Execute Genesys lookup query for given object type.
		/// </summary>
		/// <param name="objectType">Configuration object type in terms of Genesys.</param>
		/// <param name="query">Requested name or pattern.</param>
		/// <param name="format">Format of the result.</param>
		/// <returns>An array of names of matching objects of given type.</returns>
		public string[] GenesysLookup(string objectType, string query, string format)
		{
			return (string[])CallWebService(true, true, 
				new WebServiceCallback(delegate()
				{
					return ConfigService.GenesysLookup(SessionId, objectType, query, format);
				})
			);
		}
		
		/// <summary>
		/// Batch update of objects in Genesys terms.
		/// </summary>
		/// <param name="objectType">Configuration object type in terms of Genesys.</param>
		/// <param name="objectDbid">Configuration object Genesys DBID.</param>
		/// <param name="updates">An array of updates as name-value pairs.</param>
		/// <returns>Result code returned by the server.</returns>
		public int GenesysUpdate(string objectType, int objectDbid, string[] updates)
		{
			return (int)CallWebService(true, true, 
				new WebServiceCallback(delegate()
				{
					return ConfigService.GenesysUpdate(SessionId, objectType, objectDbid, updates);
				})
			);
		}

		/// <summary>
		/// Executes a command that returns no records.
		/// </summary>
		/// <param name="command">Command text.</param>
		/// <returns>
		/// Number of records affected by the command.
		/// </returns>
		public int ExecuteNonQuery(string command)
		{
			return (int)CallWebService(true, true, 
				new WebServiceCallback(delegate()
				{
					return ConfigService.ExecuteNonQuery(SessionId, command);
				})
			);
		}
		
		/// <summary>
		/// Executes a query command to get several records from repository.
		/// </summary>
		/// <param name="command">Command text.</param>
		/// <returns>
		/// An object array containing row values.
		/// </returns>
		public object[][] ExecuteQuery(string command)
		{
			return (object[][])CallWebService(true, true, 
				new WebServiceCallback(delegate()
				{
					return ConfigService.ExecuteQuery(SessionId, command);
				})
			);
		}

		protected override void OnConnected()
		{
			// Paths are copied before re-adding, presumably because the server side forgets
			// registrations when the session changes.
			string[] paths = updateManager.UpdatePaths.CopyCurrentPaths();

			if(paths != null && paths.Length > 0)
			{
				Log.Info("Repository update paths must be reset after a reconnect");
				// Re-adding happens before base.OnConnected so handlers of the Connected event
				// already see active update paths.
				updateManager.AddUpdatePaths(paths);
                foreach (string repositoryPath in paths)
                {
                    Log.Info("Added repository path for updates: '{0}'", repositoryPath);
                }
			}
			
			base.OnConnected();
		}

		private bool Create(string objectName, ObjectType type, Property[] properties)
		{
			return (bool)CallWebService(true, true,
				new WebServiceCallback(delegate()
				{
					return ConfigService.Create(
						SessionId, 
						objectName, 
						type,
						properties);
				})
			);
		}

		private bool Update(
			string objectName, ObjectType type, 
			ObjectStatus status, Property[] properties)
		{
			return (bool)CallWebService(true, true,
				new WebServiceCallback(delegate()
				{
					return ConfigService.Update(
						SessionId, 
						objectName, 
						type,
						(int) status,
						properties);
				})
			);
		}

		private ConfigObject[] GetListFast(string byName, string notByName, ObjectType byType,
			string propertyName, string valueLike, string[] propertyNames)
		{
			return (ConfigObject[])CallWebService(true, true,
				new WebServiceCallback(delegate()
				{
					// The service returns each object as a string, which is parsed by the
					// ConfigObject constructor.
					string[] e = ConfigService.GetListFast(
						SessionId, 
						DateTime.Now, 
						byName, 
						notByName,
						(int)byType, 
						propertyName,
						valueLike, 
						propertyNames);

					// A null answer is passed through as null rather than as an empty array.
					if(e == null)
					{
						return null;
					}
	
					ConfigObject[] result = new ConfigObject[e.Length];
	
					for(int i = 0; i < result.Length; i++)
					{
						result[i] = new ConfigObject(e[i]);
					}
	
					return result;
				})
			);
		}

		/// <summary>
		/// Throws for a null object, for the Unknown and Deleted types, and for a null or empty
		/// name.
		/// </summary>
		private static void TestValidity(ConfigObject configObject)
		{
			if(configObject == null)
			{
				throw new ArgumentNullException("configObject");
			}

			if(configObject.Type == ObjectType.Unknown ||
				configObject.Type == ObjectType.Deleted)
			{
				throw new ArgumentException(
					"ConfigObject.Type is a required field", "configObject");
			}

			if(configObject.Name == null || configObject.Name.Length == 0)
			{
				throw new ArgumentException(
					"ConfigObject.Name is a required field", "configObject");
			}
		}
	}
}
