/*
 * Holds the server's running flags and status and measures uptime from the UTC moment the instance
 * was created; WaitForCondition lets a caller poll these flags against a timeout.
 */
using System;
using System.Threading;

namespace SoldeNex.Server
{

  ///-------------------------------------------------------------------------
  /// <summary>
  ///   Server runtime state.
  /// </summary>
  public class RuntimeState : IRuntimeState
  {

    #region Constants

    private const int PollingTime = 100;

    #endregion


    #region Properties

    public DateTime StartDate
    {
      get { return startDate; }
    }
    public TimeSpan Uptime
    {
      get { return DateTime.UtcNow - startDate; }
    }
    public ServerStatus Status
    {
      get;
      set;
    }
    public bool Active
    {
      get;
      set;
    }
    public bool Aborted
    {
      get;
      set;
    }
    public bool Suspended
    {
      get;
      set;
    }

    #endregion


    #region Methods

    public void Abort()
    {
      Active = false;
      Aborted = true;
    }

    /// <summary>
    /// Sleeps 100 ms before every check, so a true result comes no sooner than 100 ms; a 1 s
    /// timeout allows ten checks, a 50 ms one still allows one, and a zero or negative timeout
    /// returns false without checking.
    /// </summary>
    public bool WaitForCondition(TimeSpan timeout, Predicate<RuntimeState> match)
    {
      int timeoutTime = (int)timeout.TotalMilliseconds;
      while (timeoutTime > 0)
      {
        Thread.Sleep(PollingTime);
        timeoutTime -= PollingTime;

        if (match(this))
        {
          return true;
        }
      }
      return false;
    }

    #endregion


    #region Fields

    private readonly DateTime startDate = DateTime.UtcNow;

    #endregion
  }
}
