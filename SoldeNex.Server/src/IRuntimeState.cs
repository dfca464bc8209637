/*
 * Tracks the server's lifecycle state; WindowsService waits on it for Running or Aborted when
 * starting and for Aborted when stopping, and treats a false WaitForCondition result as a timeout.
 */
namespace SoldeNex.Server {
    #region Using Directives

    using System;
    #endregion

    public interface IRuntimeState {
        DateTime StartDate { get; }

        TimeSpan Uptime { get; }

        ServerStatus Status { get; set; }

        bool Active { get; set; }

        bool Aborted { get; set; }

        bool Suspended { get; set; }

        void Abort();

        bool WaitForCondition(TimeSpan timeout, Predicate<RuntimeState> match);
    }
}
