/*
 * Declares a continuous ratio parameter, with Advanced exposure, for how far a mutated value must
 * move from its parent, given as a fraction of the mutation span.
 */
using System;
using System.Linq;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Determines how different should the mutated chromosome be comparing to the parent.
    /// </summary>
    public class OptimizationMutationTolerance : ParameterContinuous
    {
        public override double ValueDefault { get { return 0.0005; } }
        public override Guid Guid { get { return new Guid("150794b0-e975-413f-99cc-87a92cb2c982"); } }
        public override Unit Unit { get { return Unit.Ratio; } }
        public override UserMode Exposure { get { return UserMode.Advanced; } }
        /// <summary>
        /// With the default 0.0005 and a span of 0 to 100, the required difference is 0.0005 * 100
        /// = 0.05.
        /// </summary>
        public override string Description { get { return "A normalized difference of expected mutation from the parent. E.g. when mutation span is 0 To 100 and mutationToleranceNormalized is 0.001, then mutation will be performed until the result is 0.001 * 100 = 0.1 different from the original."; } }
    }
}
