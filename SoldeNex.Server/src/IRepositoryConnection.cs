/*
 * A disposable repository connection through an SRS client: it is initialized with a server object
 * path, can register for notifications under a base path, and raises events when objects are
 * updated or removed or the server object changes.
 */
namespace SoldeNex.Server {
    #region Using Directives

    using System;
    using System.Collections.Generic;

    using SoldeNex.Net.SRS;
    #endregion

    public interface IRepositoryConnection : IDisposable {
        ISRSClient RepositoryClient { get; }

        event EventHandler<RepositoryObjectEventArgs> ObjectUpdated;
        event EventHandler<RepositoryObjectEventArgs> ObjectRemoved;
        event EventHandler ServerObjectChanged;

        RepositoryServerObject ServerObject { get; }

        void Initialize(string serverObjectPath);
        void RegisterForNotifications(string basePath);
        IEnumerable<ConfigObject> RetrieveAllObjects();
        void UpdateServerObject(IWindowsServer server);
    }
}
