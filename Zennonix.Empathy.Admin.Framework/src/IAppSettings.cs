/*
 * Application settings: client identity, version and credentials, typed values read and written by
 * key, Save to persist them, and the server's capabilities.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using SoldeNex.Net.Core;

    public interface IAppSettings
    {
        string ClientId { get; }

        string Version { get; }

        T Get<T>(string key);

        void Set<T>(string key, T value);

        void Save();

        string Username { get; }

        string Password { get; }

        Services.SystemClient.EmpathyCapabilities ServerCapabilities { get; set; }
    }
}
