/*
 * Declares an Expert-mode variable length in meters with bounds of 25 and 54 and a default of 50.
 * Its lower bound equals the upper bound of the EW division parameter.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public class BuildingDivisionLengthNS : ParameterContinuousVariable
    {
        public override double LowerBoundDefault => 25.00;
        public override double UpperBoundDefault => 54.00;
        public override double ValueDefault => 50.00;
        public override Unit Unit => Unit.Meters;
        public override UserMode Exposure => UserMode.Expert;
        public override string Description => "Range of possible North-South oriented segments division";
        public override Guid Guid => new Guid("EE425AAE-B4EC-4F62-9333-3FDAA0C125EF");
    }
}
