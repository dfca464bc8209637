/*
 * Takes server-side locks on keys for this client and keeps them alive. Lock records the key
 * locally, asks ISystemService for it, and drops the key again unless the server answers null. The
 * first granted lock starts a timer that re-locks every recorded key at each interval, which is 30
 * seconds by default. Unlock releases the key on the server and drops it locally. The lockedItems
 * list is shared with the timer thread under its own lock.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Ninject.Core;
    using Zennonix.Empathy.Services;

    public class LockManager : ILockManager
    {
        /// <summary>
        /// Returned by Lock when the server call threw, so callers see a failure with no client to
        /// name.
        /// </summary>
        private const string exceptionLockName = "!Exception!";
        private readonly List<string> lockedItems = new List<string>();
        private Timer lockTimer;
        private readonly uint timerInterval;

        [Inject]
        public IAppSettings AppSettings { get; set; }

        [Inject]
        public ISystemService SystemService { get; set; }

        [Inject]
        public IUserInteraction UserInteraction { get; set; }

        [Inject]
        public Ninject.Core.Logging.ILogger Logger { get; set; }

        [Inject]
        public ILocalizationService LocalizationService { get; set; }

        public LockManager()
            : this(30 * 1000)
        {
        }

        public LockManager(uint timerIntervalInMilliseconds)
        {
            this.timerInterval = timerIntervalInMilliseconds;
        }

        public string Lock(string key)
        {
            lock (this.lockedItems)
            {
                // Duplicates are kept out, so a single Remove drops the key.
                if (!this.lockedItems.Contains(key))
                {
                    // The key is recorded before the server call, so a timer tick during the call
                    // may already renew it.
                    this.lockedItems.Add(key);
                }
            }

            string blockerClientId;
            try
            {
                // Null means the lock was granted; otherwise the server names the client that
                // holds the lock.
                blockerClientId = SystemService.Lock(AppSettings.ClientId, key);
            }
            catch (Exception exc)
            {
                UserInteraction.Deliver("LockFailed", null, exc.Message);
                blockerClientId = LockManager.exceptionLockName;
            }

            if (blockerClientId != null)
            {
                lock (this.lockedItems)
                {
                    this.lockedItems.Remove(key);
                }
            }

            if (blockerClientId == null && this.lockTimer == null)
            {
                this.lockTimer = new Timer(this.OnTimer, null, this.timerInterval, this.timerInterval);
            }

            return blockerClientId;
        }

        public bool LockAndBlame(string key)
        {
            var blockerClientId = this.Lock(key);
            // The sentinel is skipped because the user has already had a LockFailed message; true
            // is returned only when the lock was granted.
            if (blockerClientId != null && blockerClientId != LockManager.exceptionLockName)
            {
                UserInteraction.Notify("ObjectLockedBy", blockerClientId);
            }

            return blockerClientId == null;
        }

        public void Unlock(string key)
        {
            bool released;
            try
            {
                released = SystemService.Unlock(AppSettings.ClientId, key);
            }
            catch
            {
                Logger.Warn(LocalizationService.GetText("UnlockFailedMessage"));
                // A failing call counts as released, so the key stops being renewed; a false
                // answer keeps the key in the renewal list.
                released = true;
            }

            if (released)
            {
                lock (this.lockedItems)
                {
                    this.lockedItems.Remove(key);
                }
            }
        }

        private void OnTimer(object state)
        {
            try
            {
                lock (this.lockedItems)
                {
                    // This runs on a timer thread while holding the list lock, so Lock and Unlock
                    // wait for the pass to finish. An exception stops renewal of the remaining
                    // keys for this tick and is logged.
                    foreach (var item in this.lockedItems)
                    {
                        SystemService.Lock(AppSettings.ClientId, item);
                    }
                }
            }
            catch(Exception exc)
            {
                Logger.Error(exc, LocalizationService.GetText("UpdateLockFailedMessage"));
            }
        }
    }
}
