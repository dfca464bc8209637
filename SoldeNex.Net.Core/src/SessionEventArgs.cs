/*
 * Carries the session an event concerns, and the log to use while handling it, for
 * SessionEventHandler.
 */
namespace SoldeNex.Net.Core
{
    using System;
    using SoldeNex.Net.Core.Log;

    public class SessionEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Neither argument is checked; nulls are stored and returned as given.
        /// </summary>
        public SessionEventArgs(ServerSession session, ILog log)
        {
            this.session = session;
            this.log = log;
        }

        #endregion

        #region Public properties

        public ServerSession Session
        {
            get { return session; }
        }

        public ILog Log
        {
            get { return log; }
        }

        #endregion

        #region Private fields

        private ServerSession session;
        private ILog log;

        #endregion
    }

    /// <summary>
    /// Event handler for session abandoned events.
    /// </summary>
    public delegate void SessionEventHandler(object sender, SessionEventArgs e);
}
