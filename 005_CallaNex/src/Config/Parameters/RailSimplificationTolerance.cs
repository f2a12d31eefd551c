/*
 * Declares a continuous parameter in meters, with Expert exposure, for the largest tolerance
 * allowed when simplifying curves.
 */
using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the maximum allowed simplification tolerance for curves.
    /// </summary>
    public sealed class RailSimplificationTolerance : ParameterContinuous
    {
        /// <summary>
        /// The default tolerance is 1.0 m, and each property returns this same constant value.
        /// </summary>
        public override double ValueDefault { get { return 1.0; } }
        public override Unit Unit { get { return Unit.Meters; } }
        public override UserMode Exposure { get { return UserMode.Expert; } }
        public override string Description { get { return "Defines the maximum tolerance for Axis simplification."; } }
        public override Guid Guid { get { return new Guid("a97e191c-5747-4c5e-b2b7-a681b052cb88"); } }
    }
}
