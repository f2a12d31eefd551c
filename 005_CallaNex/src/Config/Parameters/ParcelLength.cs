/*
 * Declares the grid cell size along the Y axis for orthogonal parcel division, as a Basic variable
 * parameter.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class ParcelLength : ParameterContinuousVariable
    {
        public override double LowerBoundDefault => 36d;
        public override double UpperBoundDefault => 150d;
        /// <summary>
        /// Default 125 m within 36–150 m. Paired with ParcelWidth's 75 m default, one grid cell
        /// covers 9375 m².
        /// </summary>
        public override double ValueDefault => 125d;
        public override Unit Unit => Unit.Meters;
        public override UserMode Exposure => UserMode.Basic;
        public override string Description => "Defines the size of a parcel in the meridian (Y axis) direction when dividing into an orthogonal grid.";
        public override Guid Guid => new Guid("b390e8cb-2b94-4e4a-a977-a50583935e0b");
    }
}
