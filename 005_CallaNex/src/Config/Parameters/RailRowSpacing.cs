/*
 * Declares the spacing between rows in a linear layout: default 25 m within 22–30 m, at Advanced
 * exposure.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class RailRowSpacing : ParameterContinuousVariable
    {
        /// <summary>
        /// The bounds are only 8 m apart, the tightest range among the metre-based variable
        /// parameters shown.
        /// </summary>
        public override double LowerBoundDefault => 22d;

        public override double UpperBoundDefault => 30d;

        public override double ValueDefault => 25d;

        public override Unit Unit => Unit.Meters;

        public override UserMode Exposure => UserMode.Advanced;

        public override string Description => "The spacing between rows of buildings generated in a linear pattern.";

        public override Guid Guid => new Guid("81c81327-c34e-433c-b778-94e32fb5c76c");
    }
}
