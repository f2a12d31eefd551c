/*
 * Declares an Expert-mode variable width in meters bounded by 4 and 9, with a default of 6. It
 * shares its lower bound of 4 with the end flat width parameter.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public class BuildingEndSunFlatWidth : ParameterContinuousVariable
    {
        public override double LowerBoundDefault => 4.00;
        public override double UpperBoundDefault => 9.00;
        public override double ValueDefault => 6.00;
        public override Unit Unit => Unit.Meters;
        public override UserMode Exposure => UserMode.Expert;
        public override string Description => "Depth of End Flats at end of building";
        public override Guid Guid => new Guid("476DC425-1180-4270-B299-58D4C373C961");
    }
}
