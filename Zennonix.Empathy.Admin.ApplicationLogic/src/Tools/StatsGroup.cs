/*
 * Holds one group's statistics as plain settable properties with no logic, validation or derived
 * values, so any int, including a negative one, is accepted and keeping the fields consistent with
 * each other is left to whatever code fills them.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Tools
{
    public class StatsGroup
    {
        public string GroupHash { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// This block uses the same state suffixes (Online, ReadyVideo, ReadyText, NotReady,
        /// BusyVideo, BusyText, AfterCallWork, TextChat, VideoChat, CoBrowsing, MediaSharing,
        /// AppSharing) as the TotalTime and AgentTime blocks, so adding a state means adding it to
        /// all three.
        /// </summary>
        public int AgentsOnline { get; set; }
        public int AgentsReadyVideo { get; set; }
        public int AgentsReadyText { get; set; }
        public int AgentsNotReady { get; set; }
        public int AgentsBusyVideo { get; set; }
        public int AgentsBusyText { get; set; }
        public int AgentsAfterCallWork { get; set; }
        public int AgentsTextChat { get; set; }
        public int AgentsVideoChat { get; set; }
        public int AgentsCoBrowsing { get; set; }
        public int AgentsMediaSharing { get; set; }
        public int AgentsAppSharing { get; set; }
        /// <summary>
        /// The time values are plain ints with no unit stated here, and nothing relates the
        /// TotalTime values to the AgentTime values.
        /// </summary>
        public int TotalTimeOnline { get; set; }
        public int TotalTimeReadyVideo { get; set; }
        public int TotalTimeReadyText { get; set; }
        public int TotalTimeNotReady { get; set; }
        public int TotalTimeBusyVideo { get; set; }
        public int TotalTimeBusyText { get; set; }
        public int TotalTimeAfterCallWork { get; set; }
        public int TotalTimeTextChat { get; set; }
        public int TotalTimeVideoChat { get; set; }
        public int TotalTimeCoBrowsing { get; set; }
        public int TotalTimeMediaSharing { get; set; }
        public int TotalTimeAppSharing { get; set; }
        public int TotalCallsHandled { get; set; }
        /// <summary>
        /// The agent and customer groups below form parallel breakdowns by media mode: text only,
        /// audio only, video only, and audio with video.
        /// </summary>
        public int AgentsTextOnly { get; set; }
        public int AgentsAudioOnly { get; set; }
        public int AgentsVideoOnly { get; set; }
        public int AgentsAudioAndVideo { get; set; }
        public int CustomersTextOnly { get; set; }
        public int CustomersAudioOnly { get; set; }
        public int CustomersVideoOnly { get; set; }
        public int CustomersAudioAndVideo { get; set; }
        public int CurrentTextChats { get; set; }
        public int MaxTextChats { get; set; }
        public int AgentTimeOnline { get; set; }
        public int AgentTimeReadyVideo { get; set; }
        public int AgentTimeReadyText { get; set; }
        public int AgentTimeNotReady { get; set; }
        public int AgentTimeBusyVideo { get; set; }
        public int AgentTimeBusyText { get; set; }
        public int AgentTimeAfterCallWork { get; set; }
        public int AgentTimeTextChat { get; set; }
        public int AgentTimeVideoChat { get; set; }
        public int AgentTimeCoBrowsing { get; set; }
        public int AgentTimeMediaSharing { get; set; }
        public int AgentTimeAppSharing { get; set; }
        /// <summary>
        /// Version is the only long property, and nothing in this class compares or increments it.
        /// </summary>
        public long Version { get; set; }
    }
}
