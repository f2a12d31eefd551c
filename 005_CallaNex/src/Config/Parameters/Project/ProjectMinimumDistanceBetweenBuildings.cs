/*
 * Declares the required minimum distance between any two buildings: a fixed 8 m default with no
 * bounds, at Advanced exposure.
 */
using System;

namespace CallaNex.Config.Parameters.Project
{
    public class ProjectMinimumDistanceBetweenBuildings : ParameterContinuous
    {
        /// <summary>
        /// The 8 m default equals the lower bound of BuildingGapWidth.
        /// </summary>
        public override double ValueDefault => 8d;
        public override Unit Unit => CallaNex.Config.Unit.Meters;
        public override UserMode Exposure => UserMode.Advanced;

        public override string Description => "Required minimum distance between any two buildings.";

        public override Guid Guid => new Guid("33a86ebf-3c1e-40ff-a5f1-14dbd26e158d");
    }
}
