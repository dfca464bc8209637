/*
 * A console command whose output can be extended by registered extensions.
 */
namespace SoldeNex.Server {
    public interface IShowCommand : IConsoleCommand {
        void Register(IShowCommandExtension showCommandExtension);

        void Unregister(IShowCommandExtension showCommandExtension);
    }
}
