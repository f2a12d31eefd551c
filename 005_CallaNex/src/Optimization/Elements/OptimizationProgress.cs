/*
 * Holds counters and result lists that describe how far an optimization run has got. It has no
 * logic of its own besides the text summary. SolutionPreviews starts as an empty list, while the
 * other lists stay null until something assigns them.
 */
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;

namespace CallaNex.Optimization.Elements
{
    public class OptimizationProgress
    {
        public int EnqueuedWaiting { get; set; }
        public int ProcessedCount { get; set; }
        public int InvalidCount { get; set; }
        public int ResultCount { get; set; }
        public int EnqueuedTotal { get; set; }
        public int HeightOptimizedEnqueued { get; set; }
        public int HeightOptimizedDone { get; set; }
        public List<Guid> SolutionsGuids { get; set; }
        public List<NextDesignerElements.Solution> Solutions { get; set; }
        public List<NextDesignerElements.Solution> InvalidSolutions { get; set; }

        public override string ToString()
        {
            // Only five of the counters appear in the summary, each on its own line; the height
            // counters and the lists are left out.
            return $"Finished: {ResultCount}\nProcessed: {ProcessedCount}\nInvalid: {InvalidCount}\nWaiting: {EnqueuedWaiting}\nEnqueued: {EnqueuedTotal}";
        }

        public List<SolutionPreview> SolutionPreviews { get; set; } = new List<SolutionPreview>();
    }
}
