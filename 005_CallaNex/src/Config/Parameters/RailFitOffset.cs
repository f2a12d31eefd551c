/*
 * Declares the internal offset applied to a building rail before line fitting, as a fixed
 * parameter at ND_Developer exposure.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class RailFitOffset : ParameterContinuous
    {
        /// <summary>
        /// A 5 cm default with no bounds declared, much smaller than the other metre-based values.
        /// </summary>
        public override double ValueDefault => 0.05;

        public override Unit Unit => Unit.Meters;

        public override UserMode Exposure => UserMode.ND_Developer;

        public override string Description => "Defines the internal offset of the BuildingRail for the FitLine method.\r\n" +
                                             "Higher values result in overall simplification of the Building Rail and make the generated BuildingAxis shorter.";

        public override Guid Guid => new Guid("428eb88f-18eb-45c8-b979-6e28149e2565");
    }
}
