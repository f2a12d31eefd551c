/*
 * Declares how far street directions may deviate from the dominant division angle, in radians, at
 * Advanced exposure.
 */
using System;
using System.Linq;

namespace CallaNex.Config.Parameters
{
    public sealed class ParcelDivisionAngleDeviation : ParameterContinuousVariable
    {

        public override double LowerBoundDefault => 0.0d;

        /// <summary>
        /// The range runs from 0, an orthogonal network, up to Math.PI / 12 (15 degrees). The
        /// default Math.PI / 18 is 10 degrees.
        /// </summary>
        public override double UpperBoundDefault => Math.PI / 12;

        public override double ValueDefault => Math.PI / 18;

        public override Unit Unit => Unit.Radians;

        public override UserMode Exposure => UserMode.Advanced;

        public override string Description => "Defines the maximum deviation of street orientation from the dominant division direction.\r\n" +
                                              "Zero results in an orthogonal network and higher values result in less regular partitions.";
        public override Guid Guid => new Guid("1f9e6259-37e9-46d0-b55e-a7ab2653bce4");
    }
}
