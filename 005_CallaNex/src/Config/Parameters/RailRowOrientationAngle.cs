/*
 * Declares the angle from north of building axes in linear row layouts, in radians, at Advanced
 * exposure.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class RailRowOrientationAngle : ParameterContinuousVariable
    {
        public override double LowerBoundDefault => 0d;

        public override double UpperBoundDefault => Math.PI / 2;

        /// <summary>
        /// A default of 0 keeps the axes aligned with north. The range stops at Math.PI / 2, or 90
        /// degrees, and allows no negative angles.
        /// </summary>
        public override double ValueDefault => 0d;

        public override Unit Unit => Unit.Radians;

        public override UserMode Exposure => UserMode.Advanced;

        public override string Description => "The angle between the north and the axes of buildings generated in a linear pattern.";

        public override Guid Guid => new Guid("3aea1d8e-2f15-4ca1-8888-8040ca221b68");
    }
}
