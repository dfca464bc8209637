using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using SoldeNex.Server;

namespace ExampleServer
{
  /// <summary>
  /// Installs the example as a Windows service (Windows only; see Program /s).
  /// </summary>
  [RunInstaller(true)]
  public class ExampleInstaller : Installer
  {
    public ExampleInstaller()
    {
      var processInstaller = new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem };
      var serviceInstaller = new ServiceInstaller { ServiceName = "SoldeNexExample", StartType = ServiceStartMode.Automatic };
      new AssemblyContext().UpdateInstaller(serviceInstaller);

      Installers.Add(processInstaller);
      Installers.Add(serviceInstaller);
    }
  }
}
