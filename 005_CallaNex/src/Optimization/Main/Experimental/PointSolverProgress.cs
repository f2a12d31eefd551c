/*
 * A snapshot that the collector task builds after each accepted result and sends to the progress
 * handler. It holds the kept points with their origin strings, the text report and the pipeline
 * counters.
 */
using System.Collections.Generic;
using NextDesignerGeometry.Geometry;

namespace CallaNex.Optimization.Main.Experimental
{
    public class PointSolverProgress
    {
        public List<Point> Previews { get; set; } = new List<Point>();
        public List<string> Origins { get; set; } = new List<string>();

        public string Report { get; set; } = "";

        public int EnqueuedWaiting { get; set; }
        public int ProcessedCount { get; set; }
        /// <summary>
        /// The collector fills this with the number of evaluated items still waiting to be
        /// accepted.
        /// </summary>
        public int ResultCount { get; set; }
        public int EnqueuedTotal { get; set; }

        public override string ToString()
        {
            return $"Finished: {ResultCount}\nProcessed: {ProcessedCount}\nWaiting: {EnqueuedWaiting}\nEnqueued: {EnqueuedTotal}";
        }
    }
}
