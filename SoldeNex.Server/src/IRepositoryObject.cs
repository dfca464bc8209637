/*
 * A named object of key/value settings, read with or without a typed default.
 */
namespace SoldeNex.Server {
    public interface IRepositoryObject {
        string ObjectName { get; }
        string Get(string key);
        T Get<T>(string key, T defaultValue);
        void Set<T>(string key, T value);
    }
}
