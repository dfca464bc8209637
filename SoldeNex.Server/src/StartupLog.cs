/*
 * A file log at "Startup.log" in the current directory, with its level set to Error, that attaches
 * itself to a merged log. The previous file is deleted inside the base-constructor call, before
 * the base constructor runs with that name. Disposing removes this log from its owner before the
 * file log itself is released.
 */
using System;
using System.IO;
using SoldeNex.Net.Core.Log;

namespace SoldeNex.Server
{
  public class StartupLog : FileLog
  {
    #region Constructor

    public StartupLog(MergedLog owner)
      : base(ClearStartupLogAndReturnFileName())
    {
      if (owner == null)
      {
        throw new ArgumentNullException("owner");
      }

      this.owner = owner;
      Level = LogLevel.Error;

      owner.Add(this);
    }

    #endregion

    #region FileLog Implementation

    protected override void Dispose(bool disposing)
    {
      if (disposing && owner != null)
      {
        owner.Remove(this);
      }

      base.Dispose(disposing);
    }

    #endregion


    #region Implementation

    private static string ClearStartupLogAndReturnFileName()
    {
      File.Delete(StartupLogFileName);
      return StartupLogFileName;
    }

    #endregion


    #region Fields

    private const String StartupLogFileName = "Startup.log";

    private readonly MergedLog owner;

    #endregion
  }
}
