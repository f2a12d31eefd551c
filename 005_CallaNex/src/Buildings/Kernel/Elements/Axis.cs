/*
 * Classifies and reshapes building axis polylines for a building generator. Segment directions are
 * tested against the DaylightCustom held in the BuildingGeneratorSettings singleton to tell
 * north-oriented runs from the rest. That result picks a building depth from BuildingSettings and,
 * for the first and last segments, a corner type. Angles between consecutive segment vectors,
 * compared with the global CornerAngle, decide whether and where a polyline turns, and the angle
 * between its two end arms grades a corner as sharp, regular or not sharp. MakeCorner combines
 * these to chamfer sharp corners, and the instance methods forward to the static ones with
 * Geometry.
 */
using CallaNex.Buildings.Kernel.Settings;
using CallaNex.Buildings.Kernel.Extensions;
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Line = NextDesignerGeometry.Geometry.Line;
using CallaNex.Config.Settings;
using CallaNex.Buildings.Kernel.Enums;
using NextDesignerAnalysis.Daylight;
using NextDesignerGeometry.Wrappers;

namespace CallaNex.Buildings.Kernel.Elements
{
    public class Axis
    {
        public NextDesignerGeometry.Geometry.Polyline Geometry { get; set; }

        public static bool IsNorthOriented(NextDesignerGeometry.Geometry.Line line)
        {
            // Requires DaylightSettings to be a DaylightCustom, because the `as` cast yields null
            // for any other type. The matched DirectionRange2D is discarded and only the bool is
            // used.
            var settings = BuildingGeneratorSettings.Instance.DaylightSettings as DaylightCustom;

            return settings.DoesContain(line, out DirectionRange2D directionRange2D);
        }

        public static bool IsBuildingCorner(Polyline poly)
        {
            // Scans every adjacent segment pair without stopping early. A polyline with fewer than
            // two segments never enters the loop and gives false.
            var result = false;
            List<Line> segments = poly.GetSegments();
            for (int i = 0; i < (segments.Count() - 1); i++)
            {
                if (Vector.CalculateAngle(segments[i].Vector, segments[i + 1].Vector) > BuildingGeneratorSettings.Instance.CornerAngle)
                {
                    result = true;
                }
            }

            return result;
        }

        public static Polyline MakeCorner(Polyline axis)
        {
            // Only Sharp corners are changed, and any other grade returns the input unchanged.
            // GetCornerSharpensType throws for fewer than three points or too small an angle, so
            // those inputs never reach the return below.
            if (GetCornerSharpensType(axis) == CornerSharpnes.Sharp)
            {
                var sharpness = GetFirstCornerAngle(axis) - 1.1;
                // Depth is read from the first segment before Reverse is called, so it belongs to
                // the original start arm.
                var offsetDistance = GetOffsetDistance(axis.GetSegments().FirstOrDefault());
                axis.Reverse();
                return axis.ChamferCut(Math.PI, offsetDistance, sharpness - 0.75);
            }


            return axis;
        }

        public static CornerSharpnes GetCornerSharpensType(Polyline poly)
        {
            if (poly.Points.Count < 3)
            {
                throw new Exception("Tested polyline is not corner polyline");
            }

            // The thresholds below are checked from smallest to largest, so the first match wins.
            // The first two compare the angle rounded to four decimals, while the last compares
            // the unrounded angle.
            double angle = GetSharpnesAngle(poly);

            var angleRounded = Math.Round(angle, 4);

            if (angleRounded < 0.7853981633974483d)
            {
                throw new Exception("Corner is two sharp");
            }

            if (angleRounded < 1.1938052083641213d)
            {
                return CornerSharpnes.Sharp;
            }

            if (angle > 2.356194490192345d)
            {
                return CornerSharpnes.NotSharp;
            }

            return CornerSharpnes.Regular;
        }


        public CornerSharpnes GetCornerSharpnessType()
        {
            return GetCornerSharpensType(this.Geometry);
        }

        public static List<Point> GetBuildingPoints(Polyline poly)
        {
            if (!IsBuildingCorner(poly))
            {
                throw new Exception("Needs to be corner");
            }

            // Collects the shared end point of each segment pair whose turn exceeds CornerAngle,
            // in path order. The guard above ensures the list has at least one point.
            var list = new List<Point>();
            List<Line> segments = poly.GetSegments();

            for (int i = 0; i < (segments.Count() - 1); i++)
            {
                if (Vector.CalculateAngle(segments[i].Vector, segments[i + 1].Vector) >  BuildingGeneratorSettings.Instance.CornerAngle)
                {
                    list.Add(segments[i].EndPoint);
                }
            }

            return list;
        }

        public static bool IsCorner(Polyline axi)
        {
            // Null or a single segment is not a corner. Two or more segments qualify, with no
            // angle test.
            return !(axi is null) && axi.GetSegments().Count() > 1;
        }

        public static bool IsStartNorthOriented(Polyline poly)
        {
            return IsNorthOriented(poly.GetSegments().First());
        }

        public  bool IsStartNorthOriented()
        {
            return IsStartNorthOriented(this.Geometry);
        }

        public static bool IsAxisInSameOrientation(Polyline poly)
        {
            // True when both ends share an orientation, which matches the NSNS and WEWE results of
            // GetCornerType.
            if (Axis.IsStartNorthOriented(poly) == Axis.IsEndNorthOriented(poly))
                return true;
            else
                return false;
        }

        public static bool IsEndNorthOriented(Polyline poly)
        {
            return IsNorthOriented(poly.GetSegments().Last());
        }

        public bool IsEndNorthOriented()
        {
            return IsEndNorthOriented(this.Geometry);
        }


        public static double GetOffsetDistance(
            Line line,
            BuildingSettings buildingSettings = null)
        {
            // With no settings given, the defaults from BuildingSettings.GetDefault are used.
            if (buildingSettings == null)
                buildingSettings = BuildingSettings.GetDefault();

            // A segment that is not north-oriented takes the east-west depth, and a north-oriented
            // one takes the north-south depth.
            if (!IsNorthOriented(line))
            {
                return buildingSettings.BuildingDepthEW.Value;
            }
            else
            {
                return buildingSettings.BuildingDepthNS.Value;
            }
        }

        public static double GetFirstCornerAngle(Polyline poly)
        {
            var axis = poly;
            if (IsCorner(axis))
            {
                // This is the turn between the first two segment directions, unlike
                // GetSharpnesAngle, which compares the first and last arms.
                var angle = Vector.CalculateAngle(axis.GetSegments().First().Vector, axis.GetSegments()[1].Vector);
                return angle;
            }

            throw new ArgumentException("Segment is not corner");
        }

        public static double GetSharpnesAngle(Polyline poly)
        {
            var axis = poly;
            if (IsCorner(axis))
            {
                // Reversing the last vector makes both vectors point into the polyline. For an
                // axis A-B-C this compares AB with CB, so the result is the opening angle between
                // the two arms at B.
                var reversedVector = axis.GetSegments().Last().Vector.GetReversed();
                var angle = Vector.CalculateAngle(axis.GetSegments().First().Vector, reversedVector);
                return angle;
            }

            throw new ArgumentException("Segment is not corner");
        }

        public static double GetMaxCornerAngle(Polyline poly)
        {
            double result = 0;
            // Tracks the largest turn between consecutive segments. The last index has no
            // successor and contributes 0, and an empty or single-segment polyline returns 0.
            foreach (var (item, i) in poly.GetSegments().Select((value, i) => (value, i)))
            {
                double angle = 0;
                if (i < poly.GetSegments().Count - 1)
                {
                    angle = Vector.CalculateAngle(poly.GetSegments()[i].Vector,
                                 poly.GetSegments()[i + 1].Vector);
                }

                if (result < angle)
                {
                    result = angle;
                }
            }

            return result;
        }

        public static CornerType GetCornerType(Polyline axis)
        {
            // The first letter pair describes the first segment and the second pair the last
            // segment, so NSWE starts north-oriented and ends not north-oriented.
            if (Axis.IsStartNorthOriented(axis) && Axis.IsEndNorthOriented(axis))
                return CornerType.NSNS;
            else
            if (!Axis.IsStartNorthOriented(axis) && !Axis.IsEndNorthOriented(axis))
                return CornerType.WEWE;
            else
            if (Axis.IsStartNorthOriented(axis) && !Axis.IsEndNorthOriented(axis))
                return CornerType.NSWE;
            else
            if (!Axis.IsStartNorthOriented(axis) && Axis.IsEndNorthOriented(axis))
                return CornerType.WENS;
            else
                throw new Exception("Unsolved Axis Corner Type");
        }
    }

    /// <summary>
    /// Extension forms of the Axis line helpers, as GraphBuilder calls them.
    /// </summary>
    public static class AxisExtensions
    {
        public static bool IsNorthOriented(this Line line) => Axis.IsNorthOriented(line);

        public static double GetOffsetDistance(this Line line, BuildingSettings buildingSettings = null) => Axis.GetOffsetDistance(line, buildingSettings);
    }
}
