/*
 * Holds per-queue call statistics as plain settable counters, plus a running average wait time
 * derived each time the total wait time is set. Counters come in groups with the suffixes 5, 10,
 * 15, 30 and 60, some with E20 or E30 variants. SessionIds starts as an empty dictionary that
 * callers fill.
 */
using System;
using System.Collections.Generic;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Tools
{
    public class StatsQueue
    {
        /// <summary>
        /// Counts writes to TotalWaitTime rather than calls, and serves as the divisor for
        /// AvgWaitTime.
        /// </summary>
        private int waitWrites = 0;
        private int totalWaitTime = 0;

        public String Name { get; set; }
        public String Hash { get; set; }
        public int TenantId { get; set; }

        public int Entered { get; set; }
        public int Handled { get; set; }
        public int HandledE20 { get; set; }
        public int HandledE30 { get; set; }
        public int Abandoned { get; set; }
        public int Waiting { get; set; }

        public int MaxWaitTime { get; set; }

        /// <summary>
        /// Overwritten on every TotalWaitTime write, so a value set here directly lasts only until
        /// the next write.
        /// </summary>
        public int AvgWaitTime { get; set; }

        /// <summary>
        /// Gets or sets the total number of seconds all calls have spent waiting.
        /// </summary>
        /// <value>The total wait time.</value>
        public int TotalWaitTime
        {
            get { return totalWaitTime; }
            // Divides the latest total by the number of times the total has been set. For example,
            // setting 30 and then 90 gives 30/1 = 30 and then 90/2 = 45. Integer division
            // truncates the result.
            set
            {
                waitWrites++;
                totalWaitTime = value;
                AvgWaitTime = totalWaitTime / waitWrites;
            }
        }

        public int Entered5 { get; set; }
        public int Entered10 { get; set; }
        public int Entered15 { get; set; }
        public int Entered30 { get; set; }
        public int Entered60 { get; set; }

        public int Handled5 { get; set; }
        public int Handled10 { get; set; }
        public int Handled15 { get; set; }
        public int Handled30 { get; set; }
        public int Handled60 { get; set; }

        public int Handled5E20 { get; set; }
        public int Handled10E20 { get; set; }
        public int Handled15E20 { get; set; }
        public int Handled30E20 { get; set; }
        public int Handled60E20 { get; set; }

        public int Handled5E30 { get; set; }
        public int Handled10E30 { get; set; }
        public int Handled15E30 { get; set; }
        public int Handled30E30 { get; set; }
        public int Handled60E30 { get; set; }

        public int Abandoned5 { get; set; }
        public int Abandoned10 { get; set; }
        public int Abandoned15 { get; set; }
        public int Abandoned30 { get; set; }
        public int Abandoned60 { get; set; }

        public int TransferCallsEntered { get; set; }
        public int TransferCallsHandled { get; set; }

        public int ShortCalls { get; set; }
        public int ShortCalls5 { get; set; }
        public int ShortCalls10 { get; set; }
        public int ShortCalls15 { get; set; }
        public int ShortCalls30 { get; set; }
        public int ShortCalls60 { get; set; }

        public int MediaUsed { get; set; }
        public int MediaUsed5 { get; set; }
        public int MediaUsed10 { get; set; }
        public int MediaUsed15 { get; set; }
        public int MediaUsed30 { get; set; }
        public int MediaUsed60 { get; set; }
       
        public long Version { get; set; }

        public Dictionary<String, int> SessionIds { get; private set; }

        public StatsQueue()
        {
            // Created here and given a private setter, so the property is never null and callers
            // add entries to this one instance.
            SessionIds = new Dictionary<string, int>();
        }
    }
}
