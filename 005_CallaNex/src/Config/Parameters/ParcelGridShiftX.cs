using System;
using System.Linq;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the relative horizontal shift of the center of the grid generated from the plot to facilitate better choice of relative position of the grid itself.
    /// </summary>
    public sealed class ParcelGridShiftX : ParameterContinuousVariable
    {
        /// <summary>
        /// The shift is normalized from 0 to 1 along X. The default 0 means no shift; the bounds
        /// let the search vary it across the full range.
        /// </summary>
        public override double LowerBoundDefault { get { return 0.0; } }
        public override double UpperBoundDefault { get { return 1.0; } }
        public override double ValueDefault { get { return 0.0; } }
        public override Unit Unit { get { return Unit.Ratio; } }
        public override UserMode Exposure { get { return UserMode.Advanced; } }
        public override string Description { get { return "Defines the normalized (0 to 1) shift of the initial Parcel grid in the latitudinal (X axis) direction when dividing into an orthogonal grid."; } }
        public override Guid Guid { get { return new Guid("8782d073-30c5-4081-adcd-604fcaee56b1"); } }
    }
}
