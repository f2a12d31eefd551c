/*
 * Declares an Advanced-mode percentage parameter that defaults to 0, leaving the whole default 100
 * to the three smaller apartment ratios.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class ApartmentRatio4Bedrooms : ParameterContinuous
    {
        public override double ValueDefault => 0.0;
        public override Unit Unit => Unit.Percentage;
        public override UserMode Exposure => UserMode.Advanced;
        public override string Description => "Defines the percentage of M5 apartments in the estate.";
        public override Guid Guid => new Guid("c71832a7-6465-458a-a9bd-a98b740398b4");
    }
}
