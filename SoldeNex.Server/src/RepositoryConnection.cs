using System;
using System.Collections.Generic;

using SoldeNex.Net.SRS;

namespace SoldeNex.Server
{
    /// <summary>
    /// A connection to VnSRS repository that supports notification on changes in the VnSRS configuration.
    /// </summary>
    public class RepositoryConnection : IRepositoryConnection, IDisposable
    {
        /// <summary>
        /// Gets the VnSRS configuration server connection.
        /// </summary>
        public SoldeNex.Net.SRS.ISRSClient RepositoryClient
        {
            get { return repositoryClient; }
        }

        /// <summary>
        /// Gets the objects that represents the "application" object that corresponds to the
        /// SoldeNex Communications Server executable in the VnSRS repository.
        /// </summary>
        public RepositoryServerObject ServerObject { get; private set; }

        public event EventHandler<RepositoryObjectEventArgs> ObjectUpdated;
        public event EventHandler<RepositoryObjectEventArgs> ObjectRemoved;
        public event EventHandler ServerObjectChanged;

        private readonly SoldeNex.Net.SRS.ISRSClient repositoryClient;

        public RepositoryConnection(SoldeNex.Net.SRS.ISRSClient repositoryClient)
        {
            if (repositoryClient == null)
            {
                throw new ArgumentNullException("repositoryClient");
            }

            this.repositoryClient = repositoryClient;
        }

        /// <summary>
        /// <para>
        /// Initializes the repository connection by retrieving (or creating) the server object in the VnSRS
        /// and setting up event notification.
        /// </para>
        /// </summary>
        /// <param name="serverObjectPath">The full path and name to the object in the VnSRS configuration
        /// environment that represents the VnSRS service in Windows</param>
        public void Initialize(string serverObjectPath)
        {
            var configObject = repositoryClient.Get(serverObjectPath);

            if (configObject == null)
            {
                // Create the object if it doesn't already exist
                configObject = new ConfigObject(serverObjectPath, ObjectType.CfgApplication, ObjectStatus.Enabled);
                // A missing server object is created as an enabled CfgApplication at the given
                // path.
                repositoryClient.Create(configObject);
            }

            ServerObject = new RepositoryServerObject(configObject);
            // ServerObject must be set before subscribing, because the handler reads
            // ServerObject.ObjectName on every notification.
            repositoryClient.ObjectUpdated += OnRepositoryObjectUpdated;
        }

        /// <summary>
        /// <para>
        /// Registers the connection for notification on VnSRS object changes in a specified path.
        /// </para>
        /// </summary>
        /// <param name="basePath">Path in the VnSRS environment to recieve notification for</param>
        public void RegisterForNotifications(string basePath)
        {
            // Paths added here also decide which objects RetrieveAllObjects returns.
            repositoryClient.UpdatePaths.Add(basePath);
        }

        /// <summary>
        /// <para>
        /// Retrieves all objects that are in the monitored VnSRS paths.
        /// </para>
        /// </summary>
        /// <returns>List of retrieved VnSRS objects</returns>
        public IEnumerable<ConfigObject> RetrieveAllObjects()
        {
            foreach (var updatePath in repositoryClient.UpdatePaths)
            {
                // Each registered path is queried with "/%" appended, and only CfgApplication
                // objects are requested.
                var matchingObjects = repositoryClient.GetList(updatePath + "/%", "",
                    SoldeNex.Net.SRS.ObjectType.CfgApplication) ?? new ConfigObject[0];

                foreach (var matchedObject in matchingObjects)
                {
                    // Enumeration is lazy, so nothing is queried until the caller iterates, and
                    // Initialize must have run first because ServerObject is read here. Inactive
                    // objects and this server's own object are skipped.
                    if (!IsActiveObject(matchedObject) || matchedObject.Name == ServerObject.ObjectName)
                    {
                        continue;
                    }

                    // Each match is fetched again by name, so the caller receives the object as
                    // returned by Get rather than the list entry.
                    yield return repositoryClient.Get(matchedObject.Name);
                }
            }
        }

        ~RepositoryConnection()
        {
            Dispose(false);
        }

        /// <summary>
        /// <para>
        /// Closes the configuration server connection on connection disposal.
        /// </para>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// <para>
        /// Closes the configuration server connection on connection disposal.
        /// </para>
        /// </summary>
        /// <param name="disposing">Specifies if the function is called from IDisposable context or Finalize</param>
        protected virtual void Dispose(bool disposing)
        {
            // On the finalizer path the client is left alone, since another managed object may
            // already have been finalized.
            if (disposing)
            {
                // Logout is called only while a session is open.
                if (repositoryClient.LoggedIn)
                {
                    repositoryClient.Logout();
                }

                // The handler is detached before the client is disposed, so no notification
                // arrives on a half-disposed connection.
                repositoryClient.ObjectUpdated -= OnRepositoryObjectUpdated;
                repositoryClient.Dispose();
            }
        }

        /// <summary>
        /// <para>
        /// Updates the server object in the VnSRS with information about the state of the
        /// SoldeNex Communications Server instance.
        /// </para>
        /// </summary>
        /// <param name="server">The communication server instance to query state from</param>
        public void UpdateServerObject(IWindowsServer server)
        {
            if (server == null)
            {
                throw new ArgumentNullException("server");
            }

            // Initialize must be called first, because it sets ServerObject.
            if (ServerObject == null)
            {
                throw new InvalidOperationException("The RepositoryConnection instance is not initialized");
            }

            ServerObject.StartDate = server.RuntimeState.StartDate;
            ServerObject.Status = server.RuntimeState.Status;
            ServerObject.Version = server.Version;

            // The whole stored config object is sent, including the start date, status and version
            // set just above.
            repositoryClient.Update(ServerObject.ConfigObject);
        }

        /// <summary>
        /// <para>
        /// VnSRS configuration object updated event.
        /// </para>
        /// </summary>
        /// <param name="sender">Event sender object</param>
        /// <param name="e">Event context</param>
        private void OnRepositoryObjectUpdated(object sender, ConfigObjectEventArgs e)
        {
            var configObject = e.ConfigObject;

            // Changes to this server's own object replace the stored object and raise only
            // ServerObjectChanged, never ObjectUpdated or ObjectRemoved.
            if (configObject.Name == ServerObject.ObjectName)
            {
                ServerObject.ConfigObject = configObject;
                OnServerObjectChanged();
                return;
            }

            // Objects that are neither active nor deleted or disabled raise no event.
            if (IsActiveObject(configObject))
            {
                OnObjectUpdated(configObject);
            }
            else if (IsDeletedOrDisabledObject(configObject))
            {
                OnObjectRemoved(configObject);
            }
        }

        /// <summary>
        /// Indicates whether or not the specified VnSRS configuration object is an active SoldeNex service.
        /// </summary>
        /// <param name="configObject">Object to check</param>
        /// <returns>True if the provided object is an active SoldeNex service, else false</returns>
        private static bool IsActiveObject(ConfigObject configObject)
        {
            return configObject.Type == ObjectType.CfgApplication && configObject.Is(ObjectStatus.Enabled);
        }

        /// <summary>
        /// Indicates whether or not the specified object is a deleted or disabled object.
        /// </summary>
        /// <param name="configObject">Object to check</param>
        /// <returns>True if the provided object is a deleted or disabled SoldeNex service, else false</returns>
        private static bool IsDeletedOrDisabledObject(ConfigObject configObject)
        {
            // && binds tighter than ||, so this is true for any DeletedApplication, or for a
            // CfgApplication that is Disabled.
            return configObject.Type == ObjectType.DeletedApplication ||
                configObject.Type == ObjectType.CfgApplication && configObject.Is(ObjectStatus.Disabled);
        }

        protected virtual void OnObjectUpdated(ConfigObject configObject)
        {
            // Copying the delegate first means a handler removed after the null check cannot cause
            // a NullReferenceException on the call.
            var handler = ObjectUpdated;

            if (handler != null)
            {
                handler(this, new RepositoryObjectEventArgs(configObject));
            }
        }

        protected virtual void OnObjectRemoved(ConfigObject configObject)
        {
            var handler = ObjectRemoved;

            if (handler != null)
            {
                handler(this, new RepositoryObjectEventArgs(configObject));
            }
        }

        protected virtual void OnServerObjectChanged()
        {
            var handler = ServerObjectChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
