using System;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Log;

namespace SoldeNex.Net.Console
{
  /// <summary>
  /// A console command to run; whatever is written to Log goes back to the console session.
  /// </summary>
  public class ConsoleExecuteEventArgs : EventArgs
  {
    public ConsoleExecuteEventArgs(string command, ServerSession session, ILog log)
    {
      Command = command;
      Session = session;
      Log = log;
    }

    public string Command { get; private set; }

    public ServerSession Session { get; private set; }

    public ILog Log { get; private set; }
  }
}
