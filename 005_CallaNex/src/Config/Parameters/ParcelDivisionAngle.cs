/*
 * Declares the dominant parcel-division direction, measured from north in radians, as a Basic
 * variable parameter.
 */
using System;
using System.Linq;

namespace CallaNex.Config.Parameters
{
    public sealed class ParcelDivisionAngle : ParameterContinuousVariable
    {

        public override double LowerBoundDefault => -Math.PI / 2;

        public override double UpperBoundDefault => Math.PI / 2;

        /// <summary>
        /// About Math.PI / 6, or 30 degrees, inside the −90 to +90 degree range set by the bounds.
        /// </summary>
        public override double ValueDefault => 0.523598776;

        public override Unit Unit => Unit.Radians;

        public override UserMode Exposure => UserMode.Basic;

        public override string Description => "The main direction of parcel division measured from the north.";
        public override Guid Guid => new Guid("59ba06f9-4b00-407f-9e37-43c1555fa93f");
    }
}
