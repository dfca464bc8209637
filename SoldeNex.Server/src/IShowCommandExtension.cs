/*
 * Writes extra information to the writer, given the command's arguments.
 */
namespace SoldeNex.Server {
    using System.IO;
    public interface IShowCommandExtension {
        void ShowInformation(TextWriter writer, string[] args);
    }
}
