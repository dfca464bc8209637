/*
 * Takes, checks and releases named locks held for this client.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    public interface ILockManager
    {
        string Lock(string key);

        bool LockAndBlame(string key);

        void Unlock(string key);
    }
}
