/*
 * Declares how far the end points of building axes may shift on a rail, as a variable parameter at
 * Expert exposure.
 */
using System;



namespace CallaNex.Config.Parameters
{
    public sealed class BuildingPlacementVariance : ParameterContinuousVariable
    {
        /// <summary>
        /// A lower bound of 0 allows no shift at all; the 8 m default sits at the midpoint of the
        /// 0–16 m range.
        /// </summary>
        public override double LowerBoundDefault => 0d;
        public override double UpperBoundDefault => 16d;

        public override double ValueDefault => 8d;

        public override Unit Unit => Unit.Meters;

        public override UserMode Exposure => UserMode.Expert;

        public override string Description => "Defines how \"jittered\" the placement of buildings on a building rail may be.\r\n" +
                                             "This is measured by allowed shift of end points of the Building Axes.";


        public override Guid Guid => new Guid("0979c304-e8ba-4d78-ba5a-c7003d87889b");
    }
}
