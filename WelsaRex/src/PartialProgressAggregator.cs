using System.Collections.Generic;

namespace WelsaRex
{
    /// <summary>
    /// Aggregate the results for a subset of data for disparate parallel threads to report their progress during
    /// operations, and ensure that results arrive in a logically correct order.  
    /// </summary>
    public class PartialProgressAggregator
    {
        /// <summary>
        /// Sums the latest progress each part reports; each part's value replaces its own previous
        /// one rather than adding to it.
        /// </summary>
        public long TaskTotal     { get; protected set; }
        public long TaskCompleted { get; protected set; }

        // ID to hold the amount of work completed.
        protected Dictionary<int,long> PartCompleted = new Dictionary<int,long>();

        public PartialProgressAggregator(long TaskTotalIn)
        {
            TaskTotal = TaskTotalIn;
        }

        // Called from each thread to update its individual status.
        public void MergeProgress(out long CurrentCompleted, int PartId, long PartCompletedNew)
        {
            long PartCompletedPrevious;

            // The lock covers both the dictionary and the running total so that parallel parts do
            // not lose updates.
            lock (this) 
            {
                if (PartCompleted.ContainsKey(PartId))
                {
                    PartCompletedPrevious = PartCompleted[PartId];
                    PartCompleted[PartId] = PartCompletedNew;
                    // The old value is subtracted before the new one is added, so a part that
                    // reports 40 and then 70 adds 70 in all, not 110.
                    TaskCompleted -= PartCompletedPrevious;
                    TaskCompleted += PartCompletedNew;
                }
                else
                {
                    PartCompleted.Add(PartId, PartCompletedNew);
                    TaskCompleted += PartCompletedNew;
                }
                CurrentCompleted = TaskCompleted;
            }
        }
    }
}
