using System;
using System.Linq;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the relative vertical shift of the center of the grid generated from the plot to facilitate better choice of relative position of the grid itself.
    /// </summary>
    public sealed class ParcelGridShiftY : ParameterContinuousVariable
    {
        /// <summary>
        /// The shift is normalized from 0 to 1 along Y, mirroring ParcelGridShiftX. The default 0
        /// means no shift.
        /// </summary>
        public override double LowerBoundDefault { get { return 0.0; } }
        public override double UpperBoundDefault { get { return 1.0; } }
        public override double ValueDefault { get { return 0; } }
        public override Unit Unit { get { return Unit.Ratio; } }
        public override UserMode Exposure { get { return UserMode.Advanced; } }
        public override string Description { get { return "Defines the normalized (0 to 1) shift of the initial Parcel grid in the meridian (Y axis) direction when dividing into an orthogonal grid."; } }
        public override Guid Guid { get { return new Guid("9153952a-1713-4683-930e-4c9923caf2cf"); } }
    }
}
