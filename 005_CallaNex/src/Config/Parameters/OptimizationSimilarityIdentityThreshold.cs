/*
 * Declares a bounded coefficient parameter, with Advanced exposure, for the similarity above which
 * two solutions count as identical when their 2D plans are compared.
 */
using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the similarity threshold used to treat two solutions as identical.
    /// </summary>
    public class OptimizationSimilarityIdentityThreshold : ParameterContinuousVariable
    {
        public override double ValueDefault { get { return 0.915; } }
        public override Guid Guid { get { return new Guid("0e076955-72d4-4101-ba6b-6d30eded3052"); } }
        public override Unit Unit { get { return Unit.Coefficient; } }
        public override UserMode Exposure { get { return UserMode.Advanced; } }
        public override string Description { get { return "Defines the similarity threshold to treat two Solutions identical (only 2D plan is compared)."; } }
        /// <summary>
        /// The bounds span only 0.9 to 0.925, a width of 0.025, and the 0.915 default sits 0.015
        /// above the lower bound.
        /// </summary>
        public override double LowerBoundDefault { get { return 0.9; } }
        public override double UpperBoundDefault { get { return 0.925; } }
    }
}
