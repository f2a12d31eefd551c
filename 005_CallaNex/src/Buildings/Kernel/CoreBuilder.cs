/*
 * Builds rectangular core footprints for building segment regions from each region's axis, north
 * walls and outline, and can merge the core into the region's outline. BuildCoreLine picks a point
 * on the axis (the midpoint, half a core width from the start, or the point nearest a given point)
 * and draws a line from it to the outline point nearest the north walls. BuildSegmentType turns
 * that line into a rectangle offset by half the core width. The BuildSimpleSegmentCore variants
 * then cut a lengthened core out of the outline through AdjustedOutline, add the core back by
 * union, and write Outline and CoreRegion onto the region. The WithoutSegmentUpdate variant leaves
 * the region untouched, and sizes come from BuildingGeneratorSettings.Instance and
 * CoreRequiements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Enums;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Buildings.Kernel.Goals;
using CallaNex.Buildings.Kernel.Interfaces;
using CallaNex.Buildings.Kernel.Settings;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Geometry.Intersection;

namespace CallaNex.Buildings.Kernel
{
    public class CoreBuilder
    {

        /// <summary>
        /// Length trimmed from each end of the axis in the linear single-core builder, so a
        /// 100-long axis leaves a 60-long middle line.
        /// </summary>
        static double EvacuationOneSideDistance = 20;

        bool coreCutOutFromOutline = true;

        public CoreBuilder()
        {
        }

        public static Polyline BuildCorePlaceRegionLinearSingleCore(SegmentRegion region)
        {
            // Corner regions are rejected because the trimming below assumes the axis is one
            // straight line.
            if (region.IsCorner())
            {
                throw new Exception("CoreRegion for linear regions only");
            }
            var axiAsLine = region.Axi.ToLine();
            Point linearRegionStartPoint = region.Axi.ToLine().StartPoint + axiAsLine.Vector.GetUnitized() * EvacuationOneSideDistance;
            Point linearRegionEndPoint = region.Axi.ToLine().EndPoint - axiAsLine.Vector.GetUnitized() * EvacuationOneSideDistance;

            var lineReduced = new Line(linearRegionStartPoint, linearRegionEndPoint);
            Point middleOfCore = region.Axi.GetPointAtNormalizedLength(0.5);
            Point middleOfNorthSide = region.NorthWalls.GetClosestPoint(middleOfCore);

            // The trimmed line is shifted half the way from the axis midpoint toward the nearest
            // north-wall point, turned into a rectangle using a quarter of SegmentOffsetNS, and
            // then grown outward by 0.2.
            var coreLine = lineReduced + new Vector(middleOfCore, middleOfNorthSide) * 0.5;
            return coreLine.OffsetLineToRectangle(BuildingGeneratorSettings.Instance.SegmentOffsetNS / 4).CreateExternalOffsetForClosed(0.2);

        }

        public static Polyline BuildSimpleSegmentCore(SegmentRegion segmentRegion)
        {
            bool middleCore = true;
            // With an axis of length 20 and a CoreWidth of 18, the spare length is 2, which is
            // below 3, so the core starts half a core width from the axis start instead of at the
            // middle.
            if ((segmentRegion.Axi.GetLength() - BuildingGeneratorSettings.Instance.CoreWidth) < 3)
            {
                //to short for standard core placement -> sticking out
                middleCore = false; //Core stiking out        
            }

            Line northLine = segmentRegion.NorthWalls.ToLine();
            var coreLine = BuildCoreLine(segmentRegion.Outline, segmentRegion.Axi, northLine, middleCore);
            var core = BuildSegmentType(segmentRegion, coreLine, false);
            segmentRegion.Outline.ToJson();
            var diff = AdjustedOutline(segmentRegion, core, coreLine);
            // Both shapes are grown by 0.01 before the union and the result is shrunk by 0.01
            // again, so edges that only touch merge into one region; only the first union piece is
            // kept.
            var union = Polyline.CalculateRegionsUnion(diff.CreateExternalOffsetForClosed(0.01), core.CreateExternalOffsetForClosed(0.01)).FirstOrDefault().CreateInternalOffsetForClosed(0.01);



            segmentRegion.Outline = union.GetSimplified(0.0001);

            segmentRegion.CoreRegion = core;
            return core;
        }

        public static Polyline BuildSimpleSegmentCoreWithoutSegmentUpdate(SegmentRegion segmentRegion, Point corePoint)
        {
            Line northLine = segmentRegion.NorthWalls.ToLine();
            var coreLine = BuildCoreLine(segmentRegion.Outline, segmentRegion.Axi, northLine, corePoint);
            // Passing true stops the rectangle at the core line's end instead of using the depth
            // required for the region's level count.
            var core = BuildSegmentType(segmentRegion, coreLine, true);
            return core;
        }

        public static Polyline BuildSimpleSegmentCore(SegmentRegion segmentRegion, Point corePoint)
        {
            Line northLine = segmentRegion.NorthWalls.ToLine();
            var coreLine = BuildCoreLine(segmentRegion.Outline, segmentRegion.Axi, northLine, corePoint);
            var core = BuildSegmentType(segmentRegion, coreLine, false);
            // If the cut or union throws, the outline keeps its old value, but CoreRegion is still
            // set.
            try
            {
                var union = Polyline.CalculateRegionsUnion(AdjustedOutline(segmentRegion, core, coreLine),core).FirstOrDefault();
                segmentRegion.Outline = union;
            }
            catch (Exception)
            {
            }
            segmentRegion.CoreRegion = core;
            return core;
        }

        private static Polyline AdjustedOutline(SegmentRegion segmentRegion, Polyline core, Line coreLine)
        {
            // The core line is lengthened by twice its own length before the cut, so the
            // subtracted shape reaches past the outline.
            Polyline extendedCoreLine = coreLine.ToPolyline().GetExtended(0, coreLine.GetLength() * 2);
            Line extendedLine=extendedCoreLine.ToLine();
            Polyline spoildCore = BuildSegmentType(segmentRegion, extendedLine,true);

            // Only the first piece of the difference is used, even when the cut splits the outline
            // into several pieces.
            Polyline adjustedOutline= Polyline.CalculateRegionsDifference(segmentRegion.Outline, spoildCore).First();
            spoildCore.ToJson();
            List<CurveIntersectionRecord> intersections;

            // A self-intersecting result is replaced by its longest non-intersecting part, which
            // is closed if it is still open.
            if (TryIntersect.PolylineSelf(adjustedOutline, out intersections))
            {
                adjustedOutline = adjustedOutline.GetNonIntersectingParts().OrderByDescending(x => x.GetLength()).First();
                if (!adjustedOutline.IsClosed())
                {
                    adjustedOutline.Close();
                }
                int count = intersections.Count;
            }
            adjustedOutline.ToJson();
            return adjustedOutline;
        }

        public static Polyline BuildRegularNSCore(SegmentRegion region)
        {
            // By default the core sits at the axis start and extends along the first segment. For
            // an NSWE corner it sits at the axis end and extends along the last segment, reversed.
            Point p = region.Axi.Points.First();
            Vector additionalDirection = new Vector(0, 0, 0);
            if (Axis.GetCornerType(region.Axi) == CornerType.NSWE)
            {
                //NSWE corner
                p = region.Axi.Points.Last();
                additionalDirection = region.Axi.GetSegments().Last().Vector.GetUnitized().GetReversed();
            }
            else
            {
                //NSEW corner
                additionalDirection = region.Axi.GetSegments().First().Vector.GetUnitized();
            }
            Polyline northWalls = region.GetNorthPolyline();
            if (northWalls != null)
            {
                Point northNearstPoint = northWalls.GetClosestPoint(p);
                // The segment from the axis point to the north walls is extended by 0.02 at both
                // ends.
                var verticalSegment = new Line(p, northNearstPoint).ToPolyline().GetExtended(0.02, 0.02);
                // With a CoreDepth of 6, the offset is 2.6; the segment is shifted by 2.6 along
                // the chosen direction and then offset by the same amount into a rectangle.
                double coreOffset = (BuildingGeneratorSettings.Instance.CoreDepth) / 2 - 0.4;
                Polyline core = (verticalSegment + additionalDirection * (coreOffset)).ToLine().OffsetLineToRectangle(coreOffset);

                return core;
            }
            // Returns null when the region has no north polyline.
            return null;
        }

        private static Line BuildCoreLine(Polyline outline, Polyline axi, Line northLine, bool middle = true)
        {
            Polyline axiOutlineIntersection = axi;
            Line axiLine = new Line(axiOutlineIntersection.GetSegments().First().StartPoint, axiOutlineIntersection.GetSegments().Last().EndPoint);

            Point middleOfCore;
            if (middle)
            {
                middleOfCore = axiLine.GetPointAtParameter(0.5);
                return BuildCoreLine(outline, axi, northLine, middleOfCore);

            }
            else
            {
                middleOfCore = axiLine.GetPointAtLength(BuildingGeneratorSettings.Instance.CoreWidth / 2);
                return BuildCoreLine(outline, axi, northLine, middleOfCore);
            }
        }

        private static Line BuildCoreLine(Polyline outline, Polyline axi, Line northLine, Point corePointIndicator)
        {
            Point pointOnAxi= axi.GetClosestPoint(corePointIndicator);

            Point coreInnerNorthPoint = northLine.GetClosestPoint(pointOnAxi);
            Line projectedCoreVector = new Line(coreInnerNorthPoint, pointOnAxi);

            // The nearest outline point is pushed 0.0001 further from the axis, so the core line
            // ends just outside the outline.
            Point coreSouthPoint = outline.GetClosestPoint(coreInnerNorthPoint) + projectedCoreVector.Vector.GetUnitized() * -0.0001;

            Line coreLine = new Line(pointOnAxi, coreSouthPoint);
            return coreLine;
        }

        private static Polyline BuildSegmentType(SegmentRegion segmentsRegion, Line coreLine, bool fitToOutline = false)
        {
            // The core depth depends on the number of levels in the region.
            double requiredDepth = CoreRequiements.GetDepthByLevels(segmentsRegion.Levels);
            // The core starts half a corridor width along the core line, leaving room for the
            // corridor along the axis.
            Point pCore0 = coreLine.StartPoint + coreLine.Vector.GetUnitized()*BuildingGeneratorSettings.Instance.CorridorWidth / 2;

            if (!fitToOutline)
            {
                coreLine = new Line(pCore0, pCore0 + coreLine.Vector.GetUnitized() * (requiredDepth));
            }
            else
            {
                coreLine = new Line(pCore0, coreLine.EndPoint);
            }

            Polyline core = coreLine.OffsetLineToRectangle(BuildingGeneratorSettings.Instance.CoreWidth / 2);

            return core;
        }
    }
}
