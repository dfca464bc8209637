using System;
using Ninject.Core.Logging;

namespace Zennonix.Empathy.Admin.ApplicationLogic
{
    /// <summary>
    /// Hands the one adapter over the merged log to every type that asks for a logger.
    /// </summary>
    public class LoggerFactory : ILoggerFactory
    {
        private readonly LoggerAdapter loggerAdapter;

        public LoggerFactory(LoggerAdapter loggerAdapter)
        {
            this.loggerAdapter = loggerAdapter;
        }

        public ILogger GetLogger(Type type)
        {
            return loggerAdapter;
        }
    }
}
