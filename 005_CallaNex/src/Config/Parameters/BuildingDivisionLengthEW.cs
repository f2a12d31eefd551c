/*
 * Declares an Expert-mode variable length in meters bounded by 16 and 25, with a default of 22.
 * The class is not sealed, so a subclass could override these defaults.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public class BuildingDivisionLengthEW : ParameterContinuousVariable
    {
        public override double LowerBoundDefault => 16.00;
        public override double UpperBoundDefault => 25.00;
        public override double ValueDefault => 22.00;
        public override Unit Unit => Unit.Meters;
        public override UserMode Exposure => UserMode.Expert;
        public override string Description => "Range of possible North-South oriented segments division";
        public override Guid Guid => new Guid("93979CF1-1DAE-44DA-BF7D-93F39F56CE44");
    }
}
