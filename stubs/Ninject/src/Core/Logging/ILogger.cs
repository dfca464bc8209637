// Replaces Ninject 1.x: the logging hooks (Ninject.Core.Logging).
namespace Ninject.Core.Logging
{
    using System;

    public interface ILogger
    {
        Type Type { get; }

        bool IsDebugEnabled { get; }

        bool IsInfoEnabled { get; }

        bool IsWarnEnabled { get; }

        bool IsErrorEnabled { get; }

        bool IsFatalEnabled { get; }

        void Debug(string format, params object[] args);

        void Debug(Exception exception, string format, params object[] args);

        void Info(string format, params object[] args);

        void Info(Exception exception, string format, params object[] args);

        void Warn(string format, params object[] args);

        void Warn(Exception exception, string format, params object[] args);

        void Error(string format, params object[] args);

        void Error(Exception exception, string format, params object[] args);

        void Fatal(string format, params object[] args);

        void Fatal(Exception exception, string format, params object[] args);
    }

    /// <summary>
    /// Connected with kernel.Components.Connect; asked for the logger of every injected ILogger.
    /// </summary>
    public interface ILoggerFactory
    {
        ILogger GetLogger(Type type);
    }

    /// <summary>
    /// Used until a logger factory is connected: writes nothing.
    /// </summary>
    internal class NullLogger : ILogger
    {
        public NullLogger(Type type)
        {
            this.Type = type;
        }

        public Type Type { get; private set; }

        public bool IsDebugEnabled { get { return false; } }

        public bool IsInfoEnabled { get { return false; } }

        public bool IsWarnEnabled { get { return false; } }

        public bool IsErrorEnabled { get { return false; } }

        public bool IsFatalEnabled { get { return false; } }

        public void Debug(string format, params object[] args) { }

        public void Debug(Exception exception, string format, params object[] args) { }

        public void Info(string format, params object[] args) { }

        public void Info(Exception exception, string format, params object[] args) { }

        public void Warn(string format, params object[] args) { }

        public void Warn(Exception exception, string format, params object[] args) { }

        public void Error(string format, params object[] args) { }

        public void Error(Exception exception, string format, params object[] args) { }

        public void Fatal(string format, params object[] args) { }

        public void Fatal(Exception exception, string format, params object[] args) { }
    }
}
