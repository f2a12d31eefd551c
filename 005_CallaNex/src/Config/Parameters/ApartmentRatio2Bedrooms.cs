/*
 * Declares an Advanced-mode percentage parameter that defaults to 20. Unlike the bounded variable
 * parameters, it carries only a default value and has no lower or upper bound.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class ApartmentRatio2Bedrooms : ParameterContinuous
    {
        public override double ValueDefault => 20.0;
        public override Unit Unit => Unit.Percentage;
        public override UserMode Exposure => UserMode.Advanced;
        public override string Description => "Defines the percentage of M3 apartments in the estate.";
        public override Guid Guid => new Guid("4d1fcdfc-8e2d-464c-89ff-e96be08b3a4d");
    }
}
