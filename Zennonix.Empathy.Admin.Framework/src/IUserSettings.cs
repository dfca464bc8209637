/*
 * Declares key-based user settings: typed reads with a default, typed writes and a presence check.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    public interface IUserSettings
    {
        T Get<T>(string key, T defaultValue);

        void Set<T>(string key, T value);

        bool IsSet(string key);

        void Set(string key, bool value);
    }
}
