/*
 * Checks that the server configuration names a primary repository server, a user name and a server
 * object path, and opens a logged-in repository connection with retries. Connect builds an
 * ActionExecutor, and on each try it creates a new client over the configured server list, logs
 * in, wraps the client in a connection and runs the caller's follow-up action. Any failure in that
 * sequence disposes what the try created, so the next try starts fresh. Connect does not call
 * Validate itself.
 */
using System;
using SoldeNex.Net.Core;
using SoldeNex.Net.Core.Log;
using SoldeNex.Net.SRS;


namespace SoldeNex.Server
{
  ///-------------------------------------------------------------------------
  /// <summary>
  ///   Connects to the server based on a given server configuration.
  /// </summary>
  public class RepositoryConnector : ILogger
  {

    #region Constructor

    ///-------------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the RepositoryConnector class.
    /// </summary>
    /// <param name="configuration">
    /// Configuration to use for connecting to AlriTra SRS.
    /// </param>
    public RepositoryConnector(IServerConfiguration configuration)
    {
      if (configuration == null)
      {
        throw new ArgumentNullException("configuration");
      }

      this.configuration = configuration;
    }

    #endregion


    #region Methods

    public void Validate()
    {
      // Element 0 is taken as the primary server, so an empty list and an empty first entry both
      // fail here.
      if (configuration.SystemRepositoryServers.Length == 0 || String.IsNullOrEmpty(configuration.SystemRepositoryServers[0]))
      {
        throw new ServerException("Primary AlriTra SRS Server is not configured");
      }

      if (String.IsNullOrEmpty(configuration.SrsUserName))
      {
        throw new ServerException("AlriTra SRS User Name is not configured");
      }
      if (String.IsNullOrEmpty(configuration.SrsServerObject))
      {
        throw new ServerException("AlriTra SRS object path to the Foundation Server Object is not configured");
      }
    }

    public IRepositoryConnection Connect(Action<IRepositoryConnection> actionAfterConnect)
    {
      // Ten tries with three-second waits: a connection that never succeeds gives up after nine
      // pauses, at least 27 seconds plus the time the tries themselves take.
      ActionExecutor actionExecutor = new ActionExecutor { Log = Log, MaxTries = 10, RetryWaitingTime = TimeSpan.FromSeconds(3) };
      try
      {
        IRepositoryConnection connection = null;
        actionExecutor.Execute(delegate
        {
          SRSClient client = new SRSClient(configuration.SystemRepositoryServers) { Log = Log };

          try
          {
            client.Login(configuration.SrsUserName, configuration.SrsPassword, true);
          }
          catch
          {
            // The client's update poller runs from its constructor, so a failed login disposes
            // it before the retry.
            client.Dispose();
            throw;
          }
          connection = new RepositoryConnection(client);
          try
          {
            // If the follow-up action throws, the connection and its client are both disposed and
            // connection is reset, so a failed try never leaves a half-prepared connection to be
            // returned.
            actionAfterConnect(connection);
          }
          catch
          {
            connection.Dispose();
            connection = null;
            client.Dispose();
            throw;
          }

          Log.Debug("Connection to AlriTra System Repository Server established");
        });

        return connection;
      }
      catch
      {
        Log.Error("Connection to AlriTra System Repository Server failed; giving up after {0} tries", actionExecutor.MaxTries);
        throw;
      }
    }

    #endregion


    #region Properties

    public ILog Log
    {
      get { return log; }
      set { log = value ?? NullLog.Instance; }
    }

    #endregion

    #region fields

    private readonly IServerConfiguration configuration;
    private ILog log = NullLog.Instance;

    #endregion
  }
}
