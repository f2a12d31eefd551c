/*
 * Declares the maximum building length: default 80 m within 50–120 m, at Basic exposure.
 */
using System;

namespace CallaNex.Config.Parameters
{
   public sealed class BuildingLengthMaximum : ParameterContinuousVariable
    {
        /// <summary>
        /// The 50 m lower bound sits above BuildingLengthMinimum's 45 m upper bound, so the two
        /// ranges never overlap.
        /// </summary>
        public override double LowerBoundDefault => 50d;
        public override double UpperBoundDefault => 120d;
        public override double ValueDefault => 80d;
        public override Unit Unit => Unit.Meters;
        public override UserMode Exposure => UserMode.Basic;
        public override string Description => "The maximum allowed length of a building.";
        public override Guid Guid => new Guid("fcfbc792-afb7-49f9-9b14-44ec3861b1cc");
    }
}
