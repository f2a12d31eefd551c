/*
 * Holds one progress report from the houses optimization: counts of enqueued, waiting, processed,
 * invalid and finished items, height-optimization counts, solution previews and lists of valid and
 * invalid solutions. ToString puts five of the counts on separate lines.
 */
using CallaNex.Optimization.Elements;
using System;
using System.Collections.Generic;

namespace CallaNex.Solvers.Houses
{
    public class OptimizationProgressHouses
    {
        public List<SolutionPreview> SolutionPreviews { get; set; } = new List<SolutionPreview>();
        public int EnqueuedWaiting { get; set; }
        public int ProcessedCount { get; set; }
        public int InvalidCount { get; set; }
        public int ResultCount { get; set; }
        public int EnqueuedTotal { get; set; }

        public int HeightOptimizedEnqueued { get; set; }
        public int HeightOptimizedDone { get; set; }
        /// <summary>
        /// These three lists have no initializer, so they stay null until set, unlike
        /// SolutionPreviews.
        /// </summary>
        public List<Guid> SolutionsGuids { get; set; } 

        public List<Solution_Houses> Solutions { get; set; }
        public List<Solution_Houses> InvalidSolutions { get; set; }
        public override string ToString()
        {
            return string.Format("Finished: {0}\nProcessed: {1}\nInvalid: {2}\nWaiting: {3}\nEnqueued: {4}", ResultCount, ProcessedCount, InvalidCount, EnqueuedWaiting, EnqueuedTotal);
        }
    }
}
