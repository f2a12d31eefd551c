/*
 * Declares an Expert-mode variable width in meters bounded by 4 and 7. Its default of 4.5 sits
 * near the lower bound and 1.5 meters below the end-sun flat default.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public class BuildingEndFlatWidth : ParameterContinuousVariable
    {
        public override double LowerBoundDefault => 4.00;
        public override double UpperBoundDefault => 7.00;
        public override double ValueDefault => 4.50;
        public override Unit Unit => Unit.Meters;
        public override UserMode Exposure => UserMode.Expert;
        public override string Description => "Depth of End Flats adjacent to other end flat";
        public override Guid Guid => new Guid("21252CC6-0FB3-43FC-B58E-A4B4B0E7D288");
    }
}
