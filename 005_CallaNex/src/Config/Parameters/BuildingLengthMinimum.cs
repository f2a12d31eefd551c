/*
 * Declares the minimum building length: default 30 m, bounded to 20–45 m, at Basic exposure.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class BuildingLengthMinimum : ParameterContinuousVariable
    {
        public override double LowerBoundDefault => 20d;

        /// <summary>
        /// Even at 45 m it stays below the 50 m lower bound of BuildingLengthMaximum.
        /// </summary>
        public override double UpperBoundDefault => 45d;

        public override double ValueDefault => 30d;

        public override Unit Unit => Unit.Meters;

        public override UserMode Exposure => UserMode.Basic;

        public override string Description => "Defines the minimum allowed length of a building.";

        public override Guid Guid => new Guid("b36238e1-4d16-45ef-9964-ed2df5314be6");
    }
}
