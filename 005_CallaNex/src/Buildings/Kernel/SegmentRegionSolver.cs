/*
 * Lays out a middle segment region. A core, made from the union of a built core shape and the
 * inner corridor polyline, is subtracted from the segment outline, and the leftover parts are
 * kept. The largest part may be cut in two between the axis midpoint and the south outline
 * midpoint. The result is written to segment.Layout and the same segment is returned.
 */
using System.Collections.Generic;
using System.Linq;
using NextDesignerElements.Enums;
using CallaNex.Buildings.Kernel.Goals;
using ClipperLib;
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Buildings.Kernel.Settings;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Geometry.Intersection;


namespace CallaNex.Buildings.Kernel
{
    /// <summary>
    /// Test solve version with geometric offset on Polyline
    /// </summary>
    public class SegmentRegionSolver
    {
        public static SegmentRegion Solve(SegmentRegion region)
        {
            return BuildMiddleSegment(region);
        }

        public static SegmentRegion BuildMiddleSegment(SegmentRegion segment)
        {
            var corridors = new List<Polyline>();
            var flats = new List<Polyline>();
            var lines = new List<Line>();
            var geometricCorridorOffset = new Vector(0, 0, 0);
            var axiLine = Circulation.CreateSimpleCorridor(segment, false);
            var corridor = axiLine + geometricCorridorOffset;
            Polyline core = null;
            var innerPolyline = Circulation.CreateSimpleCorridor(segment, true);
            var outerCore = CoreBuilder.BuildSimpleSegmentCore(segment);
            // The union, with tolerance 0.5, must yield exactly one polyline; otherwise
            // InvalidOperationException is thrown and no layout is produced.
            if(!outerCore.TryGetSingleUnion(innerPolyline, out core, 0.5))
            {
                throw new System.InvalidOperationException("Single union failed");
            }

            var middleSegmentParts = new List<Polyline>();
            var intersections = new List<CurveIntersectionRecord>();
            TryIntersect.PolylineSelf(core, out intersections);
            if (intersections.Count != 0)
            {
                core = core.GetNonIntersectingParts().OrderByDescending(x => x.GetLength()).First();
            }

            double fixOffsetDistance = 0.0001;

            var offsetedCore = core.CreateExternalOffsetForClosed(fixOffsetDistance).CreateOffsetsForClosed(fixOffsetDistance)
                .Item2;               

            // Parts are sorted by area in descending order, so First() below is the largest
            // leftover piece.
            middleSegmentParts = Polyline.CalculateRegionsDifference(segment.Outline.CreateOffsetsForClosed(fixOffsetDistance).Item2, offsetedCore.CreateExternalOffsetForClosed(fixOffsetDistance))
                .OrderByDescending(x => x.CalculateArea())
                .Select(x => x).ToList();
            middleSegmentParts = middleSegmentParts.Select(x => x.CreateExternalOffsetForClosed(fixOffsetDistance)).ToList();

            // With the default FlatMinWidth of 4, the axis must be longer than 8 for a split to be
            // tried; shorter segments add every part unsplit.
            if(segment.Axi.GetLength() > BuildingGeneratorSettings.Instance.FlatMinWidth * 2)
            {
                var coreMiddlePoint = segment.Axi.ToLine().GetMiddlePoint();
                var southSideOutline = segment.GetSouthPolyline();
                // Without a south polyline, nothing from middleSegmentParts is added to corridors.
                if (southSideOutline != null)
                {
                    var outlineSouthMidPoint = southSideOutline.ToLine().GetMiddlePoint();
                    var partsToAdd = middleSegmentParts.Skip(1);
                    var middlePart = middleSegmentParts.First();
                    middlePart = middlePart.FixPoylineOrder(segment.Axi);
                    try
                    {
                        List<CurveIntersectionRecord> recordList;
                        if (TryIntersect.PolylineSelf(middlePart, out recordList)){
                            middlePart = middlePart.GetNonIntersectingParts().OrderByDescending(x => x.GetLength()).First();
                        }
                        // The largest part is cut only when its area exceeds twice the start of
                        // the Flat0Bedroom goal area, e.g. a start of 25 needs more than 50;
                        // otherwise it is kept whole.
                        if (middlePart.CalculateArea() > FlatGoalArea.Instance.GetByType(SpaceType.Flat0Bedroom).Start * 2d)
                        {
                            // Closest-point parameters on middlePart for the axis midpoint and the
                            // south midpoint bound the two halves. Taking the sub-segment in both
                            // directions and closing each one yields two polygons that share the
                            // cut chord.
                            var coreMidPointTo = middlePart.GetParameterAtClosestPoint(coreMiddlePoint);
                            var outlineSouthMidPointTo = middlePart.GetParameterAtClosestPoint(outlineSouthMidPoint);
                            var first = middlePart.GetSubsegmentBetweenParameters(coreMidPointTo, outlineSouthMidPointTo);
                            first.Close();
                            var second = middlePart.GetSubsegmentBetweenParameters(outlineSouthMidPointTo,
                                coreMidPointTo);
                            second.Close();
                            corridors.Add(first);
                            corridors.Add(second);
                        }
                        else
                        {
                            corridors.Add(middlePart);
                        }
                    }
                    catch(System.Exception ex)
                    {
                        // If any step of the split throws, the exception is caught here and
                        // neither middlePart nor its halves are added, while the remaining smaller
                        // parts are still added below.
                        var ee = ex.Message;
                    }
                    corridors.AddRange(partsToAdd);
                }
            }
            else
            {
                corridors.AddRange(middleSegmentParts);
            }
            // SingleOrDefault yields null when subtracting the corridor leaves nothing, and it
            // throws when more than one piece is left.
            outerCore = Polyline.CalculateRegionsDifference(outerCore, corridor).SingleOrDefault();
            flats.Add(corridor);

            // corridors holds the carved area parts, flats holds the corridor polyline, and the
            // core list holds only outerCore.
            var layout = new Layout(corridors, flats, new List<Polyline> { outerCore }, segment.GetOrientation());
            segment.Layout = layout;
            return segment;
        }
    }
}
