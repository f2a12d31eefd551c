/*
 * Sizes a building core from its level count and tests measured core dimensions against those
 * sizes. Depth and width start from CoreDepth and CoreWidth in the shared
 * BuildingGeneratorSettings. Past 7 levels, depth drops by 1 and width grows by 2. The checks
 * accept a tolerance band around those targets.
 */
using CallaNex.Buildings.Kernel.Settings;
using CallaNex.Extensions;

using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Data;
using NextDesignerElements;

namespace CallaNex.Buildings.Kernel.Goals
{
    public static class CoreRequiements
    {
        /// <summary>
        /// Uses total height instead of level count: 7 levels at 3 give 21, which is above 20, so
        /// depth drops to CoreDepth - 1. The count-based overload still returns CoreDepth for 7
        /// levels.
        /// </summary>
        public static double GetDepthByLevels(int levels, double levelHeigth)
        {
            if (levels * levelHeigth > 20)
            {
                return BuildingGeneratorSettings.Instance.CoreDepth - 1;
            }
            return BuildingGeneratorSettings.Instance.CoreDepth;
        }
        public static double GetDepthByLevels(int levels)
        {
            if (levels > 7)
            {
                return BuildingGeneratorSettings.Instance.CoreDepth - 1;
            }
            return BuildingGeneratorSettings.Instance.CoreDepth;
        }
        public static double GetWidthByLevels(int levels, double levelHeigth = 3)
        {
            if (levels > 7)
            {
                return BuildingGeneratorSettings.Instance.CoreWidth + 2;
            }
            return BuildingGeneratorSettings.Instance.CoreWidth;
        }
        public static double GetMaxWidthByLevels()
        {
            
                return BuildingGeneratorSettings.Instance.CoreWidth;
        }
        /// <summary>
        /// For 8 levels this is (CoreDepth - 1) × (CoreWidth + 2); at 7 or fewer levels it is
        /// CoreDepth × CoreWidth.
        /// </summary>
        public static double GetMinimalArea(int levels)
        {
            double depth = GetDepthByLevels(levels);
            double width = GetWidthByLevels(levels, 3);
            return depth*width;
        }
        public static bool CheckDimensionsRequirements(int maxLevels, Value2D values)
        {
            double depthRequiements = GetDepthByLevels(maxLevels);
            double widthRequiements = GetWidthByLevels(maxLevels, 3);
            // Accepted depth runs from 1 below to 2 above the target, and width from 0.5 below to
            // 1 above. Item1 is read as width and Item2 as depth.
            Interval1D depthInterval = new Interval1D(depthRequiements - 1, depthRequiements + 2);
            Interval1D widthInterval = new Interval1D(widthRequiements - 0.5, widthRequiements + 1);
            if (widthInterval.DoesContain(values.Position.Item1) && depthInterval.DoesContain(values.Position.Item2))
                return true;

            return false;
        }
        public static bool CheckDimensionsRequirements(int maxLevels, Polyline polyline)
        {
            double depthRequiements = GetDepthByLevels(maxLevels);
            double widthRequiements = GetWidthByLevels(maxLevels, 3);
            Interval1D depthInterval = new Interval1D(depthRequiements - 1, depthRequiements + 2);
            Interval1D widthInterval = new Interval1D(widthRequiements - 1, widthRequiements + 1);

            // The polyline's oriented bounds give its extents. The X length is tested against the
            // width band and the Y length against the depth band; here the width band reaches 1
            // below the target.
            Interval3D boundsPrecise = polyline.ToOrientedInterval3D();

            double depth = boundsPrecise.IntervalX.GetLength();
            double width = boundsPrecise.IntervalY.GetLength();

            if (widthInterval.DoesContain(depth) && depthInterval.DoesContain(width))
                return true;

            return false;
        }
    }
}
