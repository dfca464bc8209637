/*
 * Implements the debug console command against a shared remote log. With no argument it only
 * reports the level; with one, it sets the level first and then reports it. "on" and "off" are
 * fixed shortcuts checked before any enum name; any other word is parsed as a LogLevel name or
 * number, ignoring case.
 */
using System;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Log;

namespace SoldeNex.Server.RequestProcessing
{
  ///-------------------------------------------------------------------------
  /// <summary>
  ///   The "debug" console command: sets the level of the remote log.
  /// </summary>
  public class DebugCommand : IConsoleCommand
  {

    #region Constructor

    public DebugCommand(StringLog remoteLog)
    {
      if (remoteLog == null)
      {
        throw new ArgumentNullException("remoteLog");
      }

      this.remoteLog = remoteLog;
    }

    #endregion


    #region IConsoleCommand Implementation

    public String Name
    {
      get { return "debug"; }
    }

    public String ShortHelpText
    {
      get { return "Shows or sets the level of the remote log"; }
    }

    public String LongHelpText
    {
      // The level list is built from the enum on each call, so new levels appear in the help
      // without changes here.
      get { return "debug [on|off|<level>]\n'on' sets the remote log to Debug, 'off' back to Info; a level is one of " + String.Join(", ", Enum.GetNames(typeof(LogLevel))) + "."; }
    }

    public void Execute(String[] args, ServerSession session, ILog log)
    {
      if (args.Length > 0)
      {
        if (String.Equals(args[0], "on", StringComparison.OrdinalIgnoreCase))
        {
          remoteLog.Level = LogLevel.Debug;
        }
        else if (String.Equals(args[0], "off", StringComparison.OrdinalIgnoreCase))
        {
          remoteLog.Level = LogLevel.Info;
        }
        else
        {
          try
          {
            remoteLog.Level = (LogLevel)Enum.Parse(typeof(LogLevel), args[0], true);
          }
          catch (ArgumentException)
          {
            // Returning here skips the final report, so a bad level leaves the previous level in
            // place and prints only the error.
            log.Error("Unknown log level '{0}'.", args[0]);
            return;
          }
        }
      }

      log.Info("Remote log level: {0}", remoteLog.Level);
    }

    #endregion


    #region Fields

    private readonly StringLog remoteLog;

    #endregion

  }
}
