/*
 * Splits a building axis into pieces. A setting chosen by the axis orientation gives the step
 * count, the axis is cut at the matching polyline parameters, and the pieces are passed through
 * JoinPolylines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerGeometry.Geometry;
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Settings;
using CallaNex.Config;
using CallaNex.Config.Settings;

namespace CallaNex.Buildings.Kernel
{
    public class AxisDivisionsGeneratorSettingsBased
    {
        public static List<Polyline> Generate(Line axis, BuildingSettings buildingSettings)
        {
            // Ceiling rounds a fractional setting up, so a value of 3.2 gives 4 steps.
            int stepCount = (int) Math.Ceiling(Axis.IsNorthOriented(axis) ? (double)buildingSettings.BuildingDivisionLengthNS : (double)buildingSettings.BuildingDivisionLengthEW);

            List<double> divisionParameters = axis.DivideByStepCount(stepCount).Select(pt => axis.ToPolyline().GetParameterAtClosestPoint(pt)).ToList();
            
            return Polyline.JoinPolylines(axis.ToPolyline().Shatter(divisionParameters));
        }
    }
}
