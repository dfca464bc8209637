/*
 * Adds the server's uptime to the console show command, formatted by StringHelper.FormatTimeSpan
 * so that only days, hours and minutes appear; the arguments are ignored.
 */
using System;
using System.IO;

namespace SoldeNex.Server
{
  class UptimeShowCommandExtension : IShowCommandExtension
  {
    public UptimeShowCommandExtension(IRuntimeState runtimeState)
    {
      if (runtimeState == null)
      {
        throw new ArgumentNullException("runtimeState");
      }

      this.runtimeState = runtimeState;
    }

    #region IShowCommandExtension Implementation

    public void ShowInformation(TextWriter writer, string[] args)
    {
      writer.WriteLine("Server Uptime    : {0}", StringHelper.FormatTimeSpan(runtimeState.Uptime));
    }

    #endregion

    #region Fields

    private readonly IRuntimeState runtimeState;

    #endregion
  }
}
