/*
 * Declares log severity levels in rising numeric order, with None as zero.
 */
namespace SoldeNex.Net.Core.Log
{
    public enum LogLevel
    {
        None, // 0
        Debug, // 1
        Info, // 2
        Warn, // 3
        Error, // 4
        Fatal // 5
    }
}
