/*
 * Declares the minimum internal angle at a rail vertex for the rail to stay continuous there;
 * sharper vertices are split with gaps.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class RailLinearSplitCornerAngle : ParameterContinuousVariable
    {
        public override double LowerBoundDefault => (4 * Math.PI) / 9;

        public override double UpperBoundDefault => Math.PI;

        /// <summary>
        /// The default equals the lower bound, (4 * Math.PI) / 9 or 80 degrees, and the range
        /// reaches Math.PI, 180 degrees. For example, a 60 degree vertex is sharper than the
        /// default and gets split.
        /// </summary>
        public override double ValueDefault => (4 * Math.PI) / 9;

        public override Unit Unit => Unit.Radians;

        public override UserMode Exposure => UserMode.Basic;

        public override string Description => "Defines the minimum internal angle at a vertex of a building rail to treat it as continuous.\r\n" +
                                              "Everything sharper than that will be split with gaps.\r\n" +
                                              "0 => counter-parallel turn, 2*Pi => parallel in the same direction";

        public override Guid Guid => new Guid("a7082e36-9cad-48fb-be6d-e4bb5a6cd44c");
    }
}
