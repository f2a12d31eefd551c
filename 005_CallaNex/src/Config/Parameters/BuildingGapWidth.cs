/*
 * Declares the minimum gap between buildings on one rail as a variable parameter: 12 m by default,
 * bounded to 8–18 m, at Advanced exposure.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class BuildingGapWidth : ParameterContinuousVariable
    {
        public override double LowerBoundDefault => 8d;

        public override double UpperBoundDefault => 18d;

        public override double ValueDefault => 12d;

        public override Unit Unit => Unit.Meters;

        public override UserMode Exposure => UserMode.Advanced;

        public override string Description => "Defines the minimum gap between the buildings that are generated on the same rail.";

        /// <summary>
        /// Parsed from a constant string, so every access returns the same identifier.
        /// </summary>
        public override Guid Guid => new Guid("39af3e79-a05d-4b59-9466-137506ec988e");
    }


}
