/*
 * Declares the threshold internal angle below which a rail vertex is treated as a building corner
 * rather than a node on a straight axis, at Expert exposure.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class RailPerimeterCornerAngleLimit : ParameterContinuousVariable
    {
        public override double LowerBoundDefault => Math.PI / 2;

        public override double UpperBoundDefault => Math.PI;

        /// <summary>
        /// The default Math.PI * 5 / 6 is 150 degrees, within 90–180 degrees. At the default, a 120
        /// degree vertex counts as a corner and a 170 degree vertex as a linear node.
        /// </summary>
        public override double ValueDefault => Math.PI * 5 / 6;

        public override Unit Unit => Unit.Radians;

        public override UserMode Exposure => UserMode.Expert;

        public override string Description => "Defines the upper treshold angle between building corner and linear segment.\r\n" +
                                              "If the internal angle at a vertex of a BuildingRail is sharper than that, the vertex will be treated as a corner (otherwise just as a node in linear axis)\r\n" +
                                              "0 => counter-parallel turn, Pi => parallel in the same direction";

        public override Guid Guid => new Guid("caf68096-877a-455a-b888-87356c861367");
    }
}
