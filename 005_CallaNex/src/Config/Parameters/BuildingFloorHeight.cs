/*
 * Declares an unbounded continuous parameter for floor height in meters, with Basic exposure; each
 * property returns a constant.
 */
using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the default floor height of a corridor building.
    /// </summary>
    public sealed class BuildingFloorHeight : ParameterContinuous
    {
        public override double ValueDefault { get { return 3.0; } }        
        public override Unit Unit { get { return Unit.Meters; } }
        public override UserMode Exposure { get { return UserMode.Basic; } }
        public override string Description { get { return "Floor height of a building."; } }
        /// <summary>
        /// A new Guid is parsed on every read, but always from the same string, so the identifier
        /// compares equal each time.
        /// </summary>
        public override Guid Guid { get { return new Guid("6ba35750-a9f4-4eca-88c3-134f25e846e5"); } }
    }
}
