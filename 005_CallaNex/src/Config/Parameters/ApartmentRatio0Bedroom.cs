/*
 * Declares a fixed-value percentage parameter shown in Advanced mode with a default of 30. With
 * the four sibling ratio parameters, the defaults total 100.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class ApartmentRatio0Bedroom : ParameterContinuous
    {
        public override double ValueDefault => 30.0;
        public override Unit Unit => Unit.Percentage;
        public override UserMode Exposure => UserMode.Advanced;
        public override string Description => "Defines the percentage of M1 apartments in the estate.";
        public override Guid Guid => new Guid("0548e7ce-d949-4b0d-8ad5-7bf42249d2c9");
    }
}
