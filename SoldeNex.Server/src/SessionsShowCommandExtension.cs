/*
 * Adds a line with the server's current session count to the console show command; the arguments
 * are ignored, and the server reference is fixed at construction.
 */
using System;
using System.IO;
using SoldeNex.Net.Core;

namespace SoldeNex.Server
{

  class SessionsShowCommandExtension : IShowCommandExtension
  {

    #region Constructor

    public SessionsShowCommandExtension(IServer server)
    {
      if (server == null)
      {
        throw new ArgumentNullException("server");
      }

      this.server = server;
    }

    #endregion

    #region IShowCommandExtension Implementation

    public void ShowInformation(TextWriter writer, string[] args)
    {
      writer.WriteLine("Current Sessions : {0}", server.SessionHandler.Count);
    }

    #endregion


    #region Fields

    private readonly IServer server;

    #endregion

  }
}
