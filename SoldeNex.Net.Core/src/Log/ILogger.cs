namespace SoldeNex.Net.Core.Log
{
    /// <summary>
    /// Interface for attaching a logger.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Settable, so a log can be attached or swapped after construction.
        /// </summary>
        ILog Log { get; set; }
    }
}
