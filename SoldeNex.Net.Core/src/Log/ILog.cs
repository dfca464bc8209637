namespace SoldeNex.Net.Core.Log
{
    /// <summary>
    /// Common interface of all logs: a level and one pair of methods per severity.
    /// </summary>
    public interface ILog
    {
        LogLevel Level { get; set; }

        void Debug(string message);
        void Debug(string format, params object[] args);
        void Info(string message);
        void Info(string format, params object[] args);
        void Warn(string message);
        void Warn(string format, params object[] args);
        void Error(string message);
        void Error(string format, params object[] args);
        void Fatal(string message);
        void Fatal(string format, params object[] args);
    }
}
