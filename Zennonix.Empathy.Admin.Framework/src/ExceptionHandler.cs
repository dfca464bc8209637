/*
 * Runs an action and remembers any failure so that chained Catch and Succeeded calls can react to
 * it; every exception is logged except DoNotDeliverException. The failure lives in one field that
 * each TrySync overwrites, and the class is bound as a singleton, so Catch and Succeeded see the
 * outcome of the latest TrySync on that instance.
 */
using System;
using Ninject.Core.Logging;
using Zennonix.Empathy.Services;

namespace Zennonix.Empathy.Admin.Framework
{
	public class ExceptionHandler : IExceptionHandler
	{
		private readonly ILogger logger;
		private Exception exception;

		public ExceptionHandler(ILogger logger)
		{
			this.logger = logger;
		}

		public IExceptionHandler TrySync(Action action)
		{
			try
			{
				action();
				// Clearing the stored failure makes a success after an earlier failure count as a
				// success.
				exception = null;
			}
			catch (DoNotDeliverException exception)
			{
				this.exception = exception;
			}
			catch (Exception exception)
			{
				this.exception = exception;
				this.logger.Error("{0}", exception);
			}
			return this;
		}

		public IExceptionHandler TryAsync(Action action)
		{
			return new AsyncExceptionHandler(this.logger).TryAsync(action);
		}

		public IExceptionHandler Catch(Action<Exception> action)
		{
			if (exception != null)
				action(exception);
			return this;
		}

		/// <summary>
		/// Runs unconditionally, whatever the earlier outcome.
		/// </summary>
		public void Finally(Action action)
		{
			action();
		}

		public void Succeeded(Action action)
		{
			if (exception == null)
				action();
		}
	}
}
