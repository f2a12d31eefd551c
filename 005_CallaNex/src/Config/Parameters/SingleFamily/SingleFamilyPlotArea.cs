/*
 * Declares the target area of a single plot in square metres, as a Basic variable parameter.
 */
using System;

namespace CallaNex.Config.Parameters.SingleFamily
{
    public sealed class SingleFamilyPlotArea : ParameterContinuousVariable
    {
        public override double LowerBoundDefault => 420;
        public override double UpperBoundDefault => 1200;
        /// <summary>
        /// Default 1000 within 420–1200. At the 25 m default plot width, 1000 m² means a plot depth
        /// of 40 m.
        /// </summary>
        public override double ValueDefault => 1000;

        public override Unit Unit => Unit.SquareMeters;
        public override UserMode Exposure => UserMode.Basic;

        public override string Description => "Defines the target area of a single plot.";
        public override Guid Guid => new Guid("90809586-0313-49c6-8879-aa3836306d4c");
    }
}
