/*
 * Declares the setback a single family house keeps from its plot border: a fixed 4 m default, at
 * Basic exposure.
 */
using System;

namespace CallaNex.Config.Parameters.SingleFamily
{
    public sealed class SingleFamilyMinimumDistanceHouseToBorder : ParameterContinuous
    {
        /// <summary>
        /// A 10 m wide house with 4 m on each side needs 18 m, exactly the lower bound of
        /// SingleFamilyPlotWidth.
        /// </summary>
        public override double ValueDefault => 4d;

        public override Unit Unit => Unit.Meters;

        public override UserMode Exposure => UserMode.Basic;

        public override string Description => "The minimum distance between a single family house and the border of plot that needs to be maintained.";

        public override Guid Guid => new Guid("9652c2fe-7bd0-4b11-9d28-63daa0a5ed3f");
    }
}
