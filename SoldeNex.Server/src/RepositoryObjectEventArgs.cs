using System;
using SoldeNex.Net.SRS;


namespace SoldeNex.Server
{
  /// <summary>
  /// Carries the repository object an event is about.
  /// </summary>
  public class RepositoryObjectEventArgs : EventArgs
  {
    public RepositoryObjectEventArgs(ConfigObject configObject)
    {
      ConfigObject = configObject;
    }

    public ConfigObject ConfigObject { get; private set; }
  }
}
