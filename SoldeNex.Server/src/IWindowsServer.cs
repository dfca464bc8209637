/*
 * The server that WindowsService controls: Run executes on its own thread and is followed by
 * Dispose, while Shutdown, Pause and Continue each receive a reason from service events.
 */
namespace SoldeNex.Server {
    using System;
    using SoldeNex.Net.Core.Log;
    public interface IWindowsServer : IDisposable {
        string Version { get; }

        string DefaultServiceName { get; }

        IRuntimeState RuntimeState { get; }

        ILog ConsoleLog { get; set; }

        ILog SystemLog { get; set; }

        StringLog RemoteLog { get; }

        void Run();

        void Shutdown(string reason);

        void Pause(string reason);

        void Continue(string reason);
    }
}
