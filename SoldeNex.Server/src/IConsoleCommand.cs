/*
 * A named console command with two help texts, executed with its arguments, a server session and a
 * log.
 */
namespace SoldeNex.Server {
    using SoldeNex.Net.Core;
    using SoldeNex.Net.Core.Log;
    public interface IConsoleCommand {
        string Name { get; }

        string ShortHelpText { get; }

        string LongHelpText { get; }

        void Execute(string[] args, ServerSession session, ILog log);
    }
}
