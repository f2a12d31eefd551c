/*
 * Declares the distance between samples taken on a building rail for line fitting, as a fixed
 * parameter at ND_Developer exposure.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class RailFitSampleSpacing : ParameterContinuous
    {
        /// <summary>
        /// No bounds are declared. At the 2 m default, a 36 m rail is divided into 18 sample
        /// intervals.
        /// </summary>
        public override double ValueDefault => 2.0d;

        public override Unit Unit => Unit.Meters;

        public override UserMode Exposure => UserMode.ND_Developer;

        public override string Description => "Defines the distance between samples generated on the BuildingRail for the FitLine method.\r\n" +
                                              "Higher values guarantee higher precision at cost of the calculation time.";

        public override Guid Guid => new Guid("7cf43930-f051-4b03-8967-40cb5174241b");
    }
}
