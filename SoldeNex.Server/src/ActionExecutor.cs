/*
 * Runs a caller's action until it completes without throwing or MaxTries attempts have failed,
 * logging every failure to Log and sleeping RetryWaitingTime between attempts; the last failure is
 * rethrown to the caller.
 */
using System;
using System.Threading;
using SoldeNex.Net.Core.Log;

namespace SoldeNex.Server
{
  public class ActionExecutor : ILogger
  {
    #region Properties

    public TimeSpan RetryWaitingTime { get; set; }

    public int MaxTries
    {
      get { return maxTries; }
      set
      {
        if (value < 1)
        {
          throw new ArgumentException("MaxTries must be a positive integer number", "value");
        }

        maxTries = value;
      }
    }

    public ILog Log
    {
      get { return log; }
      set { log = value ?? NullLog.Instance; }
    }

    #endregion


    #region Constructor

    public ActionExecutor()
    {
      RetryWaitingTime = TimeSpan.Zero;
    }

    #endregion


    #region Methods

    /// <summary>
    /// The action receives the zero-based try number, so with the default MaxTries of 10 it sees 0
    /// to 9; there is no wait after the final failed try.
    /// </summary>
    public void Execute(Action<int> action)
    {
      for (int currentTry = 0; currentTry < MaxTries; currentTry++)
      {
        try
        {
          action(currentTry);
          break;
        }
        catch (Exception ex)
        {
          Log.Error("{0}", ex);
          if (currentTry + 1 == MaxTries)
          {
            throw;
          }

          Thread.Sleep(RetryWaitingTime);
        }
      }
    }

    #endregion


    #region Fields

    private int maxTries = 10;
    private ILog log = NullLog.Instance;

    #endregion
  }
}
