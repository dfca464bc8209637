/*
 * Server settings: SRS servers and credentials, the server object, repository servers and lookup
 * by key; only the service name can be set.
 */
namespace SoldeNex.Server {
    public interface IServerConfiguration {
        string WindowsServiceName { get; set; }

        string PrimarySrsServer { get; }

        string BackupSrsServer { get; }

        string SrsUserName { get; }

        string SrsPassword { get; }

        string SrsServerObject { get; }

        string[] SystemRepositoryServers { get; }

        string this[string key] { get; }

        void Save();
    }
}
