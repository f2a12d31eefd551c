/*
 * Declares a bounded area parameter in square meters, with Basic exposure, for the smallest parcel
 * that parcel division may produce.
 */
using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the minimum area of a new parcel generated in the process of division.
    /// </summary>
    public sealed class ParcelAreaMinimum : ParameterContinuousVariable
    {
        public override double LowerBoundDefault { get { return 800; } }
        public override double UpperBoundDefault { get { return 1800; } }
        /// <summary>
        /// 1.4e3 is 1400 m², which lies inside the 800 to 1800 bounds; a parcel of 1200 m² would
        /// fall below this default.
        /// </summary>
        public override double ValueDefault { get { return 1.4e3; } }
        public override Unit Unit { get { return Unit.SquareMeters; } }
        public override UserMode Exposure { get { return UserMode.Basic; } }
        public override string Description { get { return "The minimum allowed area of a parcel.\r\nAny Parcel smaller than that will be joined to an adjacent Parcel."; } }
        public override Guid Guid { get { return new Guid("4a24a9fb-db18-419d-afdd-7391d8c955ec"); } }
    }
}
