/*
 * Declares the street-facing width of a single plot, as a Basic variable parameter.
 */
using System;

namespace CallaNex.Config.Parameters.SingleFamily
{
    public sealed class SingleFamilyPlotWidth : ParameterContinuousVariable
    {
        public override double LowerBoundDefault => 18d;
        public override double UpperBoundDefault => 40d;
        /// <summary>
        /// Default 25 m within 18–40 m. Even the 18 m lower bound exceeds the 10 m default house
        /// width.
        /// </summary>
        public override double ValueDefault => 25d;
        public override Unit Unit => Unit.Meters;
        public override UserMode Exposure => UserMode.Basic;

        public override string Description => "Defines the width of a single plot. Width is the dimension of the boundary segment with access to the street.";


        public override Guid Guid => new Guid("9e475d81-5900-48bc-8488-279badd959e6");
    }
}
