/*
 * Holds average-time figures for four periods plus the time of the last update; a negative
 * LastHour marks the figures as not available.
 */
namespace Zennonix.Empathy.Admin.ApplicationLogic.Tools
{
    using System;

    public class AverageTime
    {
        public DateTime LastUpdated
        {
            get;
            set;
        }

        public bool IsAvailable
        {
            // Any LastHour of zero or above counts as available, so zero is a valid average.
            get { return this.LastHour >= 0; }
        }

        public int LastHour
        {
            get;
            set;
        }

        public int Today
        {
            get;
            set;
        }

        public int Yesterday
        {
            get;
            set;
        }

        public int LastWeek
        {
            get;
            set;
        }
    }
}
