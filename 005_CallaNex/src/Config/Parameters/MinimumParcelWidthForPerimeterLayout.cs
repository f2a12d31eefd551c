/*
 * Declares a continuous parameter in meters, with Advanced exposure, giving the smallest parcel
 * width that still allows a perimeter building layout.
 */
using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the minimum Parcel width for perimeter layout
    /// </summary>
    public sealed class MinimumParcelWidthForPerimeterLayout : ParameterContinuous
    {
        public override double ValueDefault { get { return 36.0; } }
        public override Unit Unit { get { return Unit.Meters; } }
        public override UserMode Exposure { get { return UserMode.Advanced; } }
        /// <summary>
        /// The text breaks onto two lines at \r\n; for example, a 30 by 50 m rectangular parcel has
        /// width 30 m, below the 36 m default.
        /// </summary>
        public override string Description { get { return "Defines the minimum width (after creating streets) of a Parcel to create a perimeter building layout.\r\nThe width is measured as a minimum dimension of the smallest bounding rectangle of the Parcel."; } }
        public override Guid Guid { get { return new Guid("83492c1c-1e9b-4f54-a9ff-4b0d3dbc5659"); } }
    }
}
