/*
 * Declares the area above which a parcel is halved, as a variable parameter in square metres at
 * Basic exposure.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class ParcelAreaMaximum: ParameterContinuousVariable
    {

        public override double LowerBoundDefault => 2000d;
        public override double UpperBoundDefault => 20000d;
        /// <summary>
        /// Default 6000 m² within 2000–20000 m². For example, a 9000 m² parcel exceeds the default
        /// and is split into two halves of about 4500 m².
        /// </summary>
        public override double ValueDefault => 6000d;

        public override Unit Unit => Unit.SquareMeters;
        public override UserMode Exposure => UserMode.Basic;

        public override string Description => "The maximum allowed area of a parcel.\r\n" +
                                             "Any parcel larger than that will be split in half.";
        public override Guid Guid => new Guid("81fd8a11-b6ac-4ca2-a476-1153c65697b0");
    }
}
