/*
 * Gives access to the running assembly, a settable resource assembly, the application path,
 * configuration and file version, and lets callers adjust a service and its installer or run an
 * executable.
 */
namespace SoldeNex.Server {
    using System;
    using System.Reflection;
    using System.ServiceProcess;

    public interface IAssemblyContext {
        Assembly Assembly { get; }

        Assembly ResourceAssembly { get; set; }

        string ApplicationPath { get; }

        IServerConfiguration Configuration { get; }

        string FileVersion { get; }

        event UnhandledExceptionEventHandler UnhandledException;

        void ChangeDirectoryToApplicationPath();
        void RunExecutable(string fileName);
        void UpdateInstaller(ServiceInstaller serviceInstaller);
        void UpdateService(ServiceBase service);
    }
}
