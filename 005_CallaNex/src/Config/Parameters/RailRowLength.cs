/*
 * Declares the row length for buildings laid out in a linear pattern: default 36 m within 24–120
 * m, at Advanced exposure.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class RailRowLength : ParameterContinuousVariable
    {
        public override double LowerBoundDefault => 24d;

        public override double UpperBoundDefault => 120d;

        /// <summary>
        /// The 36 m default equals the lower bound of both ParcelLength and ParcelWidth.
        /// </summary>
        public override double ValueDefault => 36d;

        public override Unit Unit => Unit.Meters;

        public override UserMode Exposure => UserMode.Advanced;

        public override string Description => "The length of rows of buildings generated in a linear pattern.";

        public override Guid Guid => new Guid("be77a6da-a4ba-4d4b-89ea-3ba47f974b0d");
    }
}
