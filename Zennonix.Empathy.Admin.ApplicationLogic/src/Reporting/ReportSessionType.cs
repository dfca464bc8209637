namespace Zennonix.Empathy.Admin.ApplicationLogic.Reporting
{
    /// <summary>
    /// Defines the known report session types.
    /// </summary>
    public enum ReportSessionType
    {
        /// <summary>
        /// Agent is fixed at 0, so the values follow in the order listed.
        /// </summary>
        Agent = 0,
        Offline,
        Customer,
        WaitingCustomer,
        Blocked,
    }
}
