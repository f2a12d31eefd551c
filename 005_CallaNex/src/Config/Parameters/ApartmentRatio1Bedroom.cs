/*
 * Declares an Advanced-mode percentage parameter with a single default of 50, the largest of the
 * five apartment ratio defaults (30, 50, 20, 0, 0).
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class ApartmentRatio1Bedroom : ParameterContinuous
    {
        public override double ValueDefault => 50.0;
        public override Unit Unit => Unit.Percentage;
        public override UserMode Exposure => UserMode.Advanced;
        public override string Description => "Defines the percentage of M2 apartments in the estate.";
        public override Guid Guid => new Guid("bf530505-a3a6-45f5-8235-82cfd3debb0c");
    }
}
