/*
 * Declares the minimum distance between buildings on different parcels, as a variable parameter:
 * default 18 m within 12–27 m, at Advanced exposure.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class StreetWidth : ParameterContinuousVariable
    {
        /// <summary>
        /// The 12 m lower bound already exceeds the 8 m default of
        /// ProjectMinimumDistanceBetweenBuildings.
        /// </summary>
        public override double LowerBoundDefault => 12d;

        public override double UpperBoundDefault => 27d;

        public override double ValueDefault => 18d;

        public override Unit Unit => Unit.Meters;

        public override UserMode Exposure => UserMode.Advanced;

        public override string Description => "The minimum distance between buildings created on different Parcels.";

        public override Guid Guid => new Guid("bff1df86-0250-4e41-95b4-b018b4946163");
    }
}
