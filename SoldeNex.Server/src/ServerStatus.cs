/*
 * Startup stages; WindowsService treats startup as done only at Running.
 */
namespace SoldeNex.Server {
    public enum ServerStatus {
        Unknown = 0,
        Stopped = 1,
        Starting = 2,
        Running = 3,
    }
}
