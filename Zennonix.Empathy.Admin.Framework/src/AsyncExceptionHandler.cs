/*
 * Runs an action on a thread-pool thread and delivers its outcome to callbacks registered with
 * Catch, Finally and Succeeded. Each callback is posted to the synchronization context captured
 * when the handler was built. A callback can be registered before or after the action completes.
 * If it is registered before, it is stored and the worker posts it when it finishes. If it is
 * registered after, the registering method posts it at once. All state is guarded by one lock
 * object, and the done flag decides which of the two paths a registration takes.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System;
    using System.Threading;
    using Ninject.Core.Logging;
    using Zennonix.Empathy.Services;

    public class AsyncExceptionHandler : IExceptionHandler
    {
        private readonly ILogger logger;
        private readonly SynchronizationContext syncContext;
        private readonly object syncRoot = new object();
        private Exception exception;
        private Action<Exception> catchAction;
        private Action finallyAction;
        private Action succeededAction;
        private bool done;

        public AsyncExceptionHandler(ILogger logger)
        {
            this.logger = logger;
            // If no context is current, a default one is installed on this thread so Post has a
            // target; the default context runs posted callbacks on the thread pool.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            }
            this.syncContext = SynchronizationContext.Current;
        }

        public IExceptionHandler TrySync(Action action)
        {
            // Synchronous work goes to a fresh ExceptionHandler and that handler is returned, so
            // callbacks chained after TrySync register there rather than here.
            return new ExceptionHandler(this.logger).TrySync(action);
        }

        public IExceptionHandler TryAsync(Action action)
        {
            return this.Execute(action);
        }

        public IExceptionHandler Catch(Action<Exception> action)
        {
            lock (this.syncRoot)
            {
                if (!this.done)
                {
                    // Stored until the action completes; a later registration replaces an earlier
                    // one.
                    this.catchAction = action;
                }
                else if (action != null && this.exception != null)
                {
                    this.syncContext.Post(state => action((Exception)state), this.exception);
                }
            }

            return this;
        }

        public void Finally(Action action)
        {
            lock (this.syncRoot)
            {
                if (!this.done)
                {
                    this.finallyAction = action;
                }
                else if (action != null)
                {
                    this.syncContext.Post(_ => action(), null);
                }
            }
        }

        public void Succeeded(Action action)
        {
            lock (this.syncRoot)
            {
                if (!this.done)
                {
                    this.succeededAction = action;
                }
                else if (action != null && this.exception == null)
                {
                    this.syncContext.Post(_ => action(), null);
                }
            }
        }

        private IExceptionHandler Execute(Action action)
        {
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    action();

                    // Done is set under the lock before the registration methods are called, so
                    // they take their posting branch. The lock is reentrant, so the nested locks
                    // in Finally and Succeeded don't block. On success Finally is posted before
                    // Succeeded.
                    lock (this.syncRoot)
                    {
                        this.done = true;
                        this.Finally(this.finallyAction);
                        this.Succeeded(this.succeededAction);
                    }
                }
                catch (Exception exc)
                {
                    // A DoNotDeliverException still reaches Catch and Finally but isn't logged.
                    if (!(exc is DoNotDeliverException))
                    {
                        this.logger.Error("{0}", exc);
                    }

                    lock (this.syncRoot)
                    {
                        this.done = true;
                        this.exception = exc;
                        this.Catch(this.catchAction);
                        this.Finally(this.finallyAction);
                    }
                }
            });

            return this;
        }
    }
}
