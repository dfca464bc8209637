/*
 * Collects named timing samples in process-wide tables and formats them as report lines. Add
 * records each sample twice: once in a running total for its key, and once in one of sixty
 * per-minute slots for that key. The slots form a ring indexed by minute number modulo 60, and
 * ClearSkippedMinutes empties the stale slots before any slot is written or summed. Every table
 * access takes syncRoot. The Log and LogAll overloads copy the keys under that lock and format
 * each key's total or last-hour sum afterwards.
 */
namespace SoldeNex.Net.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public static class Performance
    {
        #region Static fields

        private static object syncRoot = new object();

        private static Dictionary<string, PerformanceItem> performanceData = new Dictionary<string, PerformanceItem>();
        private static Dictionary<string, PerformanceItem[]> performanceHourData = new Dictionary<string, PerformanceItem[]>();
        /// <summary>
        /// UTC minute number counted from DateTime's zero tick; it is the latest minute whose slot
        /// has been cleared.
        /// </summary>
        private static long lastMinute = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMinute;

        #endregion

        #region Static methods

        public static void Add(string key, TimeSpan timeSpan)
        {
            lock (syncRoot)
            {
                int currentMinute = ClearSkippedMinutes();

                PerformanceItem item;
                if (!performanceData.TryGetValue(key, out item))
                {
                    PerformanceItem[] itemArray = new PerformanceItem[60];
                    for (int i = 0; i < 60; i++)
                        itemArray[i] = new PerformanceItem();
                    itemArray[currentMinute].Add(timeSpan);
                    // The total starts as its own item holding this first sample, so the total and
                    // the minute slot never share an instance.
                    performanceData[key] = new PerformanceItem(1, timeSpan);
                    performanceHourData[key] = itemArray;
                }
                else
                {
                    item.Add(timeSpan);
                    performanceHourData[key][currentMinute].Add(timeSpan);
                }
            }
        }

        /// <summary>
        /// Clears the slots of every minute since the last call (all of them after an hour) and
        /// returns the slot of the current minute. Called under syncRoot.
        /// </summary>
        private static int ClearSkippedMinutes()
        {
            long now = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMinute;
            // Starting no earlier than now - 59 limits the work to one pass over the ring.
            // Example: lastMinute 100 and now 103 clear slots 41, 42 and 43 and return 43. A gap
            // of two hours clears all sixty slots. If the clock has gone back, the loop does not
            // run and lastMinute keeps its larger value.
            for (long minute = Math.Max(lastMinute + 1, now - 59); minute <= now; minute++)
                foreach (PerformanceItem[] itemArray in performanceHourData.Values)
                    itemArray[minute % 60].Clear();
            lastMinute = Math.Max(lastMinute, now);
            return (int)(now % 60);
        }

        public static PerformanceItem Get(string key)
        {
            lock (syncRoot)
            {
                PerformanceItem item;
                // Returns the stored total itself, which later Add calls keep changing, or the
                // shared Empty item for an unknown key.
                return performanceData.TryGetValue(key, out item) ? item : PerformanceItem.Empty;
            }
        }

        public static PerformanceItem GetLastHour(string key)
        {
            // Sums the sixty slots into a new item, so the result is a snapshot of the last hour
            // that later samples do not alter.
            PerformanceItem performanceItem = new PerformanceItem();
            lock (syncRoot)
            {
                ClearSkippedMinutes();
                PerformanceItem[] itemArray;
                if (performanceHourData.TryGetValue(key, out itemArray))
                    foreach (PerformanceItem item in itemArray)
                        performanceItem.Add(item);
            }
            return performanceItem;
        }

        public static void Log(TextWriter writer, string key)
        {
            Log(writer, key, PerformanceOptions.None);
        }

        public static void Log(TextWriter writer, string key, PerformanceOptions options)
        {
            Log(writer, key, "{0}: {1} calls in {2} seconds ({3} per call)", options);
        }

        public static void Log(TextWriter writer, string key, string format)
        {
            Log(writer, key, format, PerformanceOptions.None);
        }

        public static void Log(TextWriter writer, string key, string format, PerformanceOptions options)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Nothing is written for a key with no calls, and that includes unknown keys.
            PerformanceItem item = ((options & PerformanceOptions.LastHour) == 0) ? Get(key) : GetLastHour(key);
            if (item.Count == 0)
                return;
            TimeSpan totalTime = item.Time;
            TimeSpan timePerCall = item.TimePerCall;
            // The arguments are the key; the count; the total time as
            // days.hours:minutes:seconds.milliseconds, with days padded to three characters; and
            // the time per call as seconds.milliseconds, with minutes folded into seconds and
            // hours dropped. Example: a total of 1 h 2 min 3.004 s gives "  0.01:02:03.004", and
            // 75.5 s per call gives "75.500".
            writer.WriteLine(format, key, item.Count, string.Format("{0,3}.{1:D2}:{2:D2}:{3:D2}.{4:D3}", totalTime.Days, totalTime.Hours, totalTime.Minutes, totalTime.Seconds, totalTime.Milliseconds), string.Format("{0,2}.{1:D3}", (timePerCall.Minutes * 60) + timePerCall.Seconds, timePerCall.Milliseconds));
        }

        public static void LogAll(TextWriter writer)
        {
            LogAll(writer, PerformanceOptions.None);
        }

        public static void LogAll(TextWriter writer, PerformanceOptions options)
        {
            // The key column is as wide as the longest key and at least 1. Example: a longest key
            // of 22 characters turns the placeholder into {0,-22}, which left-aligns keys in 22
            // columns.
            int keyLength = 1;
            List<string> keys;
            lock (syncRoot)
                keys = new List<string>(performanceData.Keys);
            foreach (string key in keys)
                keyLength = Math.Max(keyLength, key.Length);
            string format = "{0,-%KEY_LENGTH%}:{1,9} calls in {2} seconds ({3} per call)".Replace("%KEY_LENGTH%", keyLength.ToString());
            LogAll(writer, format, options);
        }

        public static void LogAll(TextWriter writer, string format)
        {
            LogAll(writer, format, PerformanceOptions.None);
        }

        public static void LogAll(TextWriter writer, string format, PerformanceOptions options)
        {
            List<string> keys;
            lock (syncRoot)
                keys = new List<string>(performanceData.Keys);
            // Top10 orders the keys by total time, largest first, and keeps the first ten; without
            // it, keys are simply sorted.
            if ((options & PerformanceOptions.Top10) != 0)
            {
                SortedDictionary<string, string> dic = new SortedDictionary<string, string>();
                foreach (string key in keys)
                {
                    PerformanceItem item = ((options & PerformanceOptions.LastHour) == 0) ? Get(key) : GetLastHour(key);
                    // The sort string is long.MaxValue minus the ticks, zero-padded to 19 digits
                    // so that string order matches number order, followed by the key so that
                    // entries stay distinct. Example: 7 ticks gives ...800, which sorts before
                    // ...802 for 5 ticks.
                    dic.Add(string.Format("{0:D19}{1}", long.MaxValue - item.Time.Ticks, key), key);
                }
                keys.Clear();
                int count = 0;
                foreach (string key in dic.Values)
                {
                    keys.Add(key);
                    if (++count >= 10)
                        break;
                }
            }
            else
                keys.Sort();
            foreach (string key in keys)
                Log(writer, key, format, options);
        }

        #endregion
    }

    /// <summary>
    /// Holds a mutable call count and summed time. Performance changes the instances it stores only
    /// under its lock.
    /// </summary>
    public sealed class PerformanceItem
    {
        #region Constructors

        public PerformanceItem()
        {
        }

        public PerformanceItem(int count, TimeSpan time)
        {
            this.count = count;
            this.time = time;
        }

        #endregion

        #region Public properties

        public static PerformanceItem Empty
        {
            get { return empty; }
        }

        public int Count
        {
            get { return count; }
        }

        public TimeSpan Time
        {
            get { return time; }
        }

        public TimeSpan TimePerCall
        {
            // Uses integer division of ticks, and returns zero when there are no calls. Example:
            // 10 ticks over 3 calls gives 3 ticks.
            get { return (count == 0) ? TimeSpan.Zero : TimeSpan.FromTicks(time.Ticks / count); }
        }

        #endregion

        #region Public methods

        public void Clear()
        {
            this.count = 0;
            this.time = TimeSpan.Zero;
        }

        public void Add(TimeSpan additionalTime)
        {
            this.count++;
            this.time += additionalTime;
        }

        public void Add(PerformanceItem performanceItem)
        {
            // A null item adds nothing.
            if (performanceItem != null)
            {
                this.count += performanceItem.Count;
                this.time += performanceItem.Time;
            }
        }

        #endregion

        #region Private fields

        private static PerformanceItem empty = new PerformanceItem();
        private int count;
        private TimeSpan time;

        #endregion
    }
}
