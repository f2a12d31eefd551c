/*
 * Declares an Advanced-mode percentage parameter that defaults to 0, so this apartment type gets
 * no share of the estate unless a user raises it.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class ApartmentRatio3Bedrooms : ParameterContinuous
    {
        public override double ValueDefault => 0.0;
        public override Unit Unit => Unit.Percentage;
        public override UserMode Exposure => UserMode.Advanced;
        public override string Description => "Defines the percentage of M4 apartments in the estate.";
        /// <summary>
        /// The Guid is rebuilt from the same literal on every read, so every instance reports an
        /// identical identifier.
        /// </summary>
        public override Guid Guid => new Guid("94a12208-7662-471a-939b-90b9b5e74caa");
    }
}
