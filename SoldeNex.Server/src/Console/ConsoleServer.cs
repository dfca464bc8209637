/*
 * Connects a packet server to the console: the constructor registers handlers for command and log
 * requests, and Dispose removes them again. A command request goes to the subscribers of Execute
 * together with a fresh output buffer, and whatever they wrote is sent back as the response text.
 * A log request returns the remote log's lines from the requested line up to the current one,
 * along with the line the next request should start at.
 */
using System;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Log;

namespace SoldeNex.Net.Console
{
  ///-------------------------------------------------------------------------
  /// <summary>
  ///   Remote console on a packet server: runs command lines of logged-in clients and hands out
  ///   the lines of the remote log.
  /// </summary>
  public class ConsoleServer : IDisposable
  {

    #region Constructor

    public ConsoleServer(ServerSocket server, StringLog remoteLog)
    {
      if (server == null)
      {
        throw new ArgumentNullException("server");
      }
      if (remoteLog == null)
      {
        throw new ArgumentNullException("remoteLog");
      }

      this.server = server;
      this.remoteLog = remoteLog;

      server.Register(typeof(ConsoleCommandRequest), true, OnCommand, "Executes a remote console command");
      server.Register(typeof(ConsoleLogRequest), true, OnLog, "Returns the lines of the remote log");
    }

    #endregion


    #region Methods

    public void Dispose()
    {
      if (server != null)
      {
        server.Unregister(typeof(ConsoleCommandRequest));
        server.Unregister(typeof(ConsoleLogRequest));
        // Clearing the reference makes a second Dispose do nothing.
        server = null;
      }
    }

    private void OnCommand(ServerConnection connection, ServerSession session, Packet packet)
    {
      var request = (ConsoleCommandRequest)packet;
      var output = new ConsoleOutputLog();

      // Copying the delegate first means the null check and the call use the same set of handlers,
      // even if subscribers change in between.
      var handler = Execute;
      if (handler != null)
      {
        handler(this, new ConsoleExecuteEventArgs(request.Command, session, output));
      }

      // A response is sent even when there are no subscribers; its output is then empty.
      connection.Send(new ConsoleCommandResponse { Output = output.Text });
    }

    private void OnLog(ServerConnection connection, ServerSession session, Packet packet)
    {
      var request = (ConsoleLogRequest)packet;
      // CurrentLine is read first, so lines logged meanwhile come with the next request.
      int nextLine = remoteLog.CurrentLine;

      connection.Send(new ConsoleLogResponse { NextLine = nextLine, Lines = remoteLog.GetLogLines(request.FromLine, nextLine) });
    }

    #endregion


    #region Events

    public event EventHandler<ConsoleExecuteEventArgs> Execute;

    #endregion


    #region Fields

    private ServerSocket server;
    private readonly StringLog remoteLog;

    #endregion

  }
}
