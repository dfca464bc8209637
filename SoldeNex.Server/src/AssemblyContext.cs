namespace SoldeNex.Server {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.ServiceProcess;

    /// <summary>
    /// The context of the running executable: its assembly, directory, version and app.config.
    /// </summary>
    public class AssemblyContext : IAssemblyContext {
        readonly Assembly assembly;
        IServerConfiguration configuration;

        /// <summary>
        /// Nothing is read here, so a missing .config does not stop construction.
        /// </summary>
        public AssemblyContext() {
            // The entry assembly is null when the code runs from unmanaged hosts.
            assembly = Assembly.GetEntryAssembly() ?? typeof(AssemblyContext).Assembly;
            ResourceAssembly = assembly;
        }

        public Assembly Assembly {
            get { return assembly; }
        }

        public Assembly ResourceAssembly { get; set; }

        public string ApplicationPath {
            get { return Path.GetDirectoryName(assembly.Location); }
        }

        /// <summary>
        /// Loaded on first use from the executable's .config and kept, so Save writes what was
        /// changed.
        /// </summary>
        public IServerConfiguration Configuration {
            get {
                if (configuration == null) {
                    configuration = ServerConfiguration.Load(assembly.Location);
                }
                return configuration;
            }
        }

        public string FileVersion {
            get { return FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion; }
        }

        public event UnhandledExceptionEventHandler UnhandledException {
            add { AppDomain.CurrentDomain.UnhandledException += value; }
            remove { AppDomain.CurrentDomain.UnhandledException -= value; }
        }

        public void ChangeDirectoryToApplicationPath() {
            Environment.CurrentDirectory = ApplicationPath;
        }

        public void RunExecutable(string fileName) {
            Process.Start(Path.Combine(ApplicationPath, fileName));
        }

        public void UpdateInstaller(ServiceInstaller serviceInstaller) {
            string serviceName = Configuration.WindowsServiceName;
            if (!string.IsNullOrEmpty(serviceName)) {
                serviceInstaller.ServiceName = serviceName;
                serviceInstaller.DisplayName = serviceName;
            }
        }

        public void UpdateService(ServiceBase service) {
            string serviceName = Configuration.WindowsServiceName;
            if (!string.IsNullOrEmpty(serviceName)) {
                service.ServiceName = serviceName;
            }
        }
    }
}
