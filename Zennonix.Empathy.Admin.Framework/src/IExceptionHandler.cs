/*
 * A fluent try/catch/finally that runs an action synchronously or asynchronously, then registers
 * callbacks for failure, completion and success.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System;

    public interface IExceptionHandler
    {
        IExceptionHandler TrySync(Action action);

        IExceptionHandler TryAsync(Action action);

        IExceptionHandler Catch(Action<Exception> action);

        void Finally(Action action);

        void Succeeded(Action action);
    }
}
