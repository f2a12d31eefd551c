/*
 * Declares a bounded coefficient parameter, with Advanced exposure, for the similarity threshold
 * that groups two solutions into one cluster by comparing their 2D plans.
 */
using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the similarity threshold used to build solutions clusters.
    /// </summary>
    public class OptimizationSimilarityClusterThreshold : ParameterContinuousVariable
    {
        public override double ValueDefault { get { return 0.84; } }
        public override Guid Guid { get { return new Guid("0bef2b2e-d015-4009-b09e-6cb637e72292"); } }
        public override Unit Unit { get { return Unit.Coefficient; } }
        public override UserMode Exposure { get { return UserMode.Advanced; } }
        public override string Description { get { return "Defines the similarity threshold to treat two Solutions belonging to the same cluster (same type). Only 2D plan is compared."; } }
        /// <summary>
        /// Default 0.84 lies inside the 0.78 to 0.905 bounds and below the identity threshold's
        /// default of 0.915, so matching solutions form clusters before they count as identical.
        /// </summary>
        public override double LowerBoundDefault { get { return 0.78; } }
        public override double UpperBoundDefault { get { return 0.905; } }
    }
}
