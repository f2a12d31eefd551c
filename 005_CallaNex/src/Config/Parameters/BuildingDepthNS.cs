/*
 * Declares a bounded continuous parameter for the default corridor-building depth in meters, with
 * Expert exposure; every property returns a fixed literal.
 */
using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the default depth of corridor-type buildings.
    /// </summary>
    public sealed class BuildingDepthNS : ParameterContinuousVariable
    {
        public override double UpperBoundDefault { get { return 21.0; } }
        public override double LowerBoundDefault { get { return 13.0; } }
        /// <summary>
        /// The default of 17 m is the midpoint of the bounds, (13 + 21) / 2 = 17, and the integer
        /// literal widens to double.
        /// </summary>
        public override double ValueDefault { get { return 17; } }
        public override Unit Unit { get { return Unit.Meters; } }
        public override UserMode Exposure { get { return UserMode.Expert; } }
        public override string Description { get { return "Default depth of a corridor building (north-south orientation)."; } }
        public override Guid Guid { get { return new Guid("2cbaf211-2272-4185-aa7f-9eb10528862c"); } }
    }
}
