/*
 * Completion state for one Begin/End operation of the client socket. The worker sets Result or
 * Exception, which records the outcome, signals a manual-reset event and invokes the callback.
 * EndInvoke blocks on that event, then returns the result or rethrows the exception. Args only
 * keeps whatever array the creator passed.
 */
using System;
using System.Threading;

namespace SoldeNex.Net.Core
{
    /// <summary>
    /// Async result of the Begin/End calls of the client socket. Setting Result or Exception
    /// completes it.
    /// </summary>
    internal class ClientAsyncResult : IAsyncResult
    {
        private readonly AsyncCallback callback;
        private readonly object asyncState;
        private readonly object[] args;
        private readonly ManualResetEvent waitHandle = new ManualResetEvent(false);
        /// <summary>
        /// Volatile so that a thread polling IsCompleted sees the write from Complete without
        /// taking a lock.
        /// </summary>
        private volatile bool isCompleted;
        private object result;
        private Exception exception;

        public ClientAsyncResult(AsyncCallback callback, object state)
            : this(callback, state, null)
        {
        }

        public ClientAsyncResult(AsyncCallback callback, object state, object[] args)
        {
            this.callback = callback;
            this.asyncState = state;
            this.args = args;
        }

        public object[] Args
        {
            get { return args; }
        }

        public object Result
        {
            set
            {
                result = value;
                Complete();
            }
        }

        public Exception Exception
        {
            set
            {
                exception = value;
                Complete();
            }
        }

        public object AsyncState
        {
            get { return asyncState; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return waitHandle; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return isCompleted; }
        }

        /// <summary>
        /// Waits for completion, then rethrows the stored exception or returns the result.
        /// </summary>
        public object EndInvoke()
        {
            waitHandle.WaitOne();
            // The exception is checked first, so if both setters ran, EndInvoke throws instead of
            // returning the result.
            if (exception != null)
                throw exception;
            return result;
        }

        private void Complete()
        {
            isCompleted = true;
            // The flag is set before the event, and the event before the callback, so a callback
            // that calls EndInvoke returns at once instead of blocking.
            waitHandle.Set();
            if (callback != null)
                callback(this);
        }
    }
}
