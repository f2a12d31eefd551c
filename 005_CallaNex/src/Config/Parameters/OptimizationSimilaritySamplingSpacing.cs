/*
 * Declares an unbounded continuous parameter in meters for the spacing of sample points used when
 * comparing solutions.
 */
using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the distance between sampling points used to compare two Solutions.
    /// </summary>
    public class OptimizationSimilaritySamplingSpacing : ParameterContinuous
    {
        /// <summary>
        /// At 0.9 m spacing, a 9 m length gives 9 / 0.9 = 10 intervals, so smaller values create
        /// more samples.
        /// </summary>
        public override double ValueDefault { get { return 0.9; } }
        public override Guid Guid { get { return new Guid("fb90ef11-b1b9-4837-a9ff-9e026925dd9f"); } }
        public override Unit Unit { get { return Unit.Meters; } }
        public override UserMode Exposure { get { return UserMode.ND_Developer; } }
        public override string Description { get { return "Defines the distance between samples generated to calculate similarity between Solutions."; } }
    }
}
