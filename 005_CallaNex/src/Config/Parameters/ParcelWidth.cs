/*
 * Declares the grid cell size along the X axis for orthogonal parcel division, as a Basic variable
 * parameter.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class ParcelWidth : ParameterContinuousVariable
    {
        public override double LowerBoundDefault => 36d;
        public override double UpperBoundDefault => 150d;
        /// <summary>
        /// Shares ParcelLength's 36–150 m bounds but defaults to 75 m instead of 125 m, so default
        /// cells are longer in Y than in X.
        /// </summary>
        public override double ValueDefault => 75d;
        public override Unit Unit => Unit.Meters;

        public override UserMode Exposure => UserMode.Basic;

        public override string Description =>
            "Defines the size of a parcel in the latitudinal (X axis) direction when dividing into an orthogonal grid.";


        public override Guid Guid => new Guid("723565af-e040-4d6b-835f-6747c228087e");
    }
}
