namespace Zennonix.Empathy.Admin.ApplicationLogic.Reporting
{
    /// <summary>
    /// One display row of the live-session list: texts already formatted for the view.
    /// </summary>
    public class ReportSessionItem
    {
        public string Name { get; set; }

        public string Group { get; set; }

        /// <summary>
        /// Id of the session on the server, kept apart from the (possibly anonymised) Name.
        /// </summary>
        public string RealId { get; set; }

        public ReportSessionType SessionType { get; set; }

        public string StatusText { get; set; }

        public string Features { get; set; }

        public string LoginTime { get; set; }

        public string ReadyTime { get; set; }

        public string NotReadyTime { get; set; }

        public string BusyTime { get; set; }

        public string AcwTime { get; set; }
    }
}
