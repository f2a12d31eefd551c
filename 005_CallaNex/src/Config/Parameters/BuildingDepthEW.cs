/*
 * Declares an Expert-mode variable length in meters that may range from 10 to 14.5. Its default of
 * 13.5 lies inside that range, 1 meter below the upper bound.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class BuildingDepthEW : ParameterContinuousVariable
    {
        /// <summary>
        /// Each bound is its own override, so listing the upper bound before the lower one does not
        /// change either value.
        /// </summary>
        public override double UpperBoundDefault => 14.5;
        public override double LowerBoundDefault => 10.00;
        public override double ValueDefault => 13.5;
        public override Unit Unit => Unit.Meters;
        public override UserMode Exposure => UserMode.Expert;
        public override string Description => "Default depth of a segment building (east-west) orientation).";
        public override Guid Guid => new Guid("024e8477-9bdb-496a-8068-df4e0c533964");
    }
}
