/*
 * Runs the show command by letting each registered extension write into one shared text buffer, in
 * registration order. The collected text goes to the log as a single Info message. Extensions can
 * be added or removed at any time: the list is copied under its lock before a run, so extensions
 * run outside the lock and changes made during a run apply to the next one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Log;

namespace SoldeNex.Server.RequestProcessing
{
  ///-------------------------------------------------------------------------
  /// <summary>
  ///   The "show" console command: every registered extension writes its part.
  /// </summary>
  public class ShowCommand : IShowCommand
  {

    #region IShowCommand Implementation

    public String Name
    {
      get { return "show"; }
    }

    public String ShortHelpText
    {
      get { return "Shows information about the server"; }
    }

    public String LongHelpText
    {
      get { return "show [args]\nShows the server's uptime, environment and sessions; each part gets the arguments."; }
    }

    public void Register(IShowCommandExtension showCommandExtension)
    {
      if (showCommandExtension == null)
      {
        throw new ArgumentNullException("showCommandExtension");
      }

      lock (extensions)
      {
        // Duplicates are not checked, so an extension registered twice writes its part twice;
        // List.Remove takes out only the first occurrence.
        extensions.Add(showCommandExtension);
      }
    }

    public void Unregister(IShowCommandExtension showCommandExtension)
    {
      lock (extensions)
      {
        extensions.Remove(showCommandExtension);
      }
    }

    public void Execute(String[] args, ServerSession session, ILog log)
    {
      List<IShowCommandExtension> list;
      lock (extensions)
      {
        list = new List<IShowCommandExtension>(extensions);
      }

      using (StringWriter writer = new StringWriter())
      {
        foreach (IShowCommandExtension extension in list)
        {
          extension.ShowInformation(writer, args);
        }
        log.Info(writer.ToString());
      }
    }

    #endregion


    #region Fields

    private readonly List<IShowCommandExtension> extensions = new List<IShowCommandExtension>();

    #endregion

  }
}
