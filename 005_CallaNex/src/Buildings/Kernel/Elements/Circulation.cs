/*
 * Builds corridor outlines for segment regions and chooses which layout piece becomes the building
 * core. CreateSimpleCorridor offsets the region axis by half the configured corridor width, except
 * for WEWE corner corridors, which go through CreateCorridorOnNothFasade and are clipped to the
 * region outline. Both SelectCoreFromLayout overloads build the region's core placement zone,
 * store it in region.CoreRegion, and rank the candidate pieces that touch that zone.
 * SelectCoreFormLayoutAndAdjust and AdjustCore then rebuild a core around the centroid of the
 * chosen piece and hand the leftover area back to the layout list or the flat list.
 */
using NextDesignerElements;
using NextDesignerElements.Enums;
using CallaNex.Buildings.Kernel.Enums;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Buildings.Kernel.Goals;
using CallaNex.Buildings.Kernel.Graph;
using CallaNex.Buildings.Kernel.Settings;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace CallaNex.Buildings.Kernel.Elements
{
    public class Circulation{
        public List<Polyline> Coridors = new List<Polyline>();
        public Polyline Axi;

 
        #region Static
        /// <summary>
        /// When extend is set, the axis used for the offset branches is lengthened with
        /// GetExtended(0.1, 0.1). The corner type is tested on the unextended axis, and the WEWE
        /// branch calls CreateCorridorOnNothFasade without the flag, so extend has no effect there.
        /// </summary>
        public static Polyline CreateSimpleCorridor(SegmentRegion segmentRegion, bool extend = false)
        {

            Polyline axi = segmentRegion.Axi;

            if (extend)
                axi = segmentRegion.Axi.GetExtended(0.1, 0.1);

            if (segmentRegion.GetRegionType() == RegionType.Corridor)
            {
           
                if (Axis.GetCornerType(segmentRegion.Axi) == CornerType.WEWE)
                {
                    return CreateCorridorOnNothFasade(segmentRegion);
                }
                else
                {
                    // Half of CorridorWidth is passed as the offset distance, so a configured
                    // width of 2.0 gives an argument of 1.0.
                    return axi.CreateButtOffset(BuildingGeneratorSettings.Instance.CorridorWidth / 2.0);
                }

            }else if (segmentRegion.GetRegionType() == RegionType.Segment)
            {
                return axi.CreateButtOffset(BuildingGeneratorSettings.Instance.CorridorWidth / 2.0);
            }
            else if (segmentRegion.GetRegionType() == RegionType.Straight)
            {
                return axi.CreateButtOffset(BuildingGeneratorSettings.Instance.CorridorWidth / 2.0);
            }

            // Any region type other than Corridor, Segment or Straight reaches this throw.
            throw new Exception("Unexpected Circulatuion Type");
        }

        /// <summary>
        /// Runs the corridor along NorthWalls when the region has them. The result is always
        /// clipped to the region outline.
        /// </summary>
        public static Polyline CreateCorridorOnNothFasade(SegmentRegion segmentRegion, bool extend = false)
        {
            Polyline axi = segmentRegion.NorthWalls;

            if (axi == null)
            {
                // Without north walls, the axis is shifted 5 units instead. The sign flips with
                // the outline's winding, so a clockwise outline gets -5.
                if (segmentRegion.Outline.IsCounterClockwiseFromTop())
                {
                    axi = segmentRegion.Axi.GetOffset(5, false);
                }
                else
                {
                    axi = segmentRegion.Axi.GetOffset(-5, false);
                }
            }

            // This extension is added on top of the unconditional GetExtended(0.1, 0.1) below.
            if (extend)
                axi = axi.GetExtended(0.1, 0.1);

            // Unlike CreateSimpleCorridor, this passes the full CorridorWidth. Single() throws
            // unless the clip yields exactly one region.
            return Polyline.CalculateRegionsIntersection(axi.GetExtended(0.1, 0.1).CreateButtOffset(BuildingGeneratorSettings.Instance.CorridorWidth),segmentRegion.Outline).Single();
        }


        #region Adjust Core

        /// <summary>
        /// Works on the single EdgeData entry; SingleOrDefault throws if there is more than one.
        /// ToList snapshots the core flats so the Flats list can be changed inside the loop.
        /// </summary>
        public static void AdjustCore(SegmentRegion region)
        {
            foreach (var flat in region.EdgeData.SingleOrDefault().Flats.Where(x => x.SpaceType == SpaceType.Core).Select(x => x).ToList())
            {
                // Without the size check, this takes the largest-area candidate that touches the
                // core zone.
                var layoutCore = SelectCoreFromLayout(region, false);
                region.EdgeData.SingleOrDefault().Flats.Remove(layoutCore);
                var Average = Point.Average(layoutCore.Outline.Points);

                var coreLine = CoreBuilder.BuildSimpleSegmentCore(region, Average);

                // The new core is grown by 0.001 before subtraction so that the remaining outline
                // piece does not share its edges.
                var otherOutlineSegment = Polyline.CalculateRegionsDifference(region.Outline, coreLine.CreateExternalOffsetForClosed(0.001)).FirstOrDefault();

                // The overlap of the old core with the rest of the outline is the part of the old
                // core that lies outside the new core. Each piece is simplified and regrown by
                // 0.01.
                var commonCoreShape = Polyline.CalculateRegionsIntersection(layoutCore.Outline.CreateOffsetsForClosed(0.01).Item2, otherOutlineSegment.CreateOffsetsForClosed(0.01).Item2)
                    .Select(x => x.GetSimplified(0.01).CreateExternalOffsetForClosed(0.01)).ToList();

                foreach (var item in commonCoreShape)
                {
                    var notUsedFlat = FlatBuilder.Build(item, region.Orientation,true);

                    if (commonCoreShape != null)
                    {
                        region.EdgeData.SingleOrDefault().Flats.Add(notUsedFlat);
                    }

                    // Each leftover piece becomes an ordinary flat and is subtracted from the
                    // core, so only the new core area stays marked as Core.
                    layoutCore -= notUsedFlat;
                }

                layoutCore.SpaceType = SpaceType.Core;
                region.EdgeData.SingleOrDefault().Flats.Remove(flat);
                region.EdgeData.SingleOrDefault().Flats.Add(layoutCore);
            }

        }


        #endregion

        /// <summary>
        /// Only normal regions
        /// </summary>
        public static Polyline SelectCoreFormLayoutAndAdjust(SegmentRegion region, ref List<Polyline> layoutPolylines,
            List<Polyline> circualtionPolylines, double fixDistacnce = 0.01)
        {
            // Every offset and simplification below uses 0.0001, whatever value the caller passes.
            fixDistacnce = 0.0001;

            // This size-verified call already removes the chosen piece from layoutPolylines when
            // it succeeds.
            var neededShapeForCore = SelectCoreFromLayout(region, ref layoutPolylines, circualtionPolylines, true);

            if (neededShapeForCore != null)
            {
                return neededShapeForCore;
            }
            else
            {
                //Needed to replace layout if we select unsignable shape of core


                var layoutCore = SelectCoreFromLayout(region, ref layoutPolylines, circualtionPolylines);
                // If no piece touches the core zone, the piece nearest the midpoint of the axis is
                // used.
                if (layoutCore == null)
                {
                    layoutCore = layoutPolylines.OrderBy(x => x.GetDistanceTo(region.Axi.ToLine().GetMiddlePoint())).First();
                }
                layoutPolylines.Remove(layoutCore);

                // Duplicate points are removed first so that a repeated vertex does not pull the
                // centroid toward itself.
                var Average = Point.Average(Point.RemoveAbsoluteDuplicates(new List<Point>(layoutCore.Points)));
                try
                {
                    // The core built without a segment update is the one used to cut the layout
                    // piece. The core built with BuildSimpleSegmentCore is the one returned.
                    var nonFixetCoreLine = CoreBuilder.BuildSimpleSegmentCoreWithoutSegmentUpdate(region, Average);

                    nonFixetCoreLine.ToJson();

                    neededShapeForCore = CoreBuilder.BuildSimpleSegmentCore(region, Average);

                    neededShapeForCore.ToJson();

                    // The piece is shrunk by the tolerance, the grown core is subtracted, and each
                    // remainder is simplified and regrown. The remainders go back into the layout
                    // in place of the removed piece.
                    var reaminingPolylines = Polyline.CalculateRegionsDifference(layoutCore.CreateInternalOffsetForClosed(fixDistacnce) , nonFixetCoreLine.CreateExternalOffsetForClosed(fixDistacnce)).Select(x => x.GetSimplified(fixDistacnce).CreateExternalOffsetForClosed(fixDistacnce));

                    layoutPolylines.AddRange(reaminingPolylines);
                }
                catch (Exception e)
                {

                    // If building fails, the removed piece is not restored. The method then
                    // returns null, or the first core if it was built before the failure.
                    layoutCore.ToJson();
                }

                return neededShapeForCore;
            }


        }


        /// <summary>
        /// Candidates come from the flats of every EdgeData entry.
        /// </summary>
        public static Flat SelectCoreFromLayout(SegmentRegion region,bool verifySize = true)
        {

            var value = region.EdgeData.SelectMany(x => x.Flats);

            var coreRegion = CoreBuilder.BuildCorePlaceRegionLinearSingleCore(region);

            region.CoreRegion = coreRegion;

            var PointOnAxi = region.Axi.GetPointAtNormalizedLength(0.5);

            var PointOnNortWall = region.NorthWalls.GetClosestPoint(PointOnAxi);

            PointOnAxi = new Line(PointOnAxi, PointOnNortWall).GetPointAtParameter(0.5);

            var cores = new List<Flat>();

            foreach (var poly in value.ToList())
            {
                // First rule: a flat qualifies if any vertex lies inside the core zone and its
                // Width and Depth meet the requirements for the region's level count.
                if (poly.Outline.Points.Any(x => x.WhereIsOn(coreRegion) == WherePointOnPolyline.Inside)
                    && poly.Width >= CoreRequiements.GetWidthByLevels(region.Levels)
                    && poly.Depth >= CoreRequiements.GetDepthByLevels(region.Levels))
                {
                    cores.Add(poly);
                }

                // Second rule: edge midpoints are tested only while no candidate has been found.
                // Once one flat qualifies, later flats can enter only through the first rule.
                if (cores.Count == 0)
                {
                    if (poly.Outline.GetSegments().Select(x => x.GetPointAtParameter(0.5)).Any(x => x.WhereIsOn(coreRegion) == WherePointOnPolyline.Inside))
                    {
                        cores.Add(poly);
                    }
                }
            }

            // Last resort: any flat whose outline intersects the core zone.
            if (cores.Count == 0)
            {
                foreach (var flat in value.ToList())
                {
                    if (Polyline.CalculateRegionsIntersection(coreRegion, flat.Outline).Count() != 0)
                    {
                        cores.Add(flat);
                    }
                }
            }

            if (verifySize)
            {
                // With verifySize, the smallest flat that meets the dimension check is returned.
                // Without it, the largest candidate is returned. Either way the result is null
                // when nothing qualifies.
                return cores.Where(core => CoreRequiements.CheckDimensionsRequirements(region.Levels, core.Outline)).OrderBy(x => x.FlatArea).FirstOrDefault();
            }
            else
            {
                return cores.OrderByDescending(x => x.FlatArea).FirstOrDefault();
            }


        }

        public static Polyline SelectCoreFromLayout(SegmentRegion region, ref List<Polyline> layoutPolylines,
            List<Polyline> circualtionPolylines, bool verifySize = true)
        {

            // In a corner region, the smallest-area piece is the core. It is removed only when
            // other pieces remain, so the list never empties, but First throws if the list is
            // already empty.
            if (region.IsCorner())
            {
                var cornerCore = layoutPolylines.OrderBy(poly => poly.CalculateArea()).First();

                if (layoutPolylines.Count > 1)
                {
                    layoutPolylines.Remove(cornerCore);
                }

                return cornerCore;
            }


            var value = layoutPolylines;

            var coreRegion = CoreBuilder.BuildCorePlaceRegionLinearSingleCore(region);

            region.CoreRegion = coreRegion;

            var PointOnAxi = region.Axi.GetPointAtNormalizedLength(0.5);

            var PointOnNortWall = region.NorthWalls.GetClosestPoint(PointOnAxi);

            PointOnAxi = new Line(PointOnAxi, PointOnNortWall).GetPointAtParameter(0.5);

            var listOfCorePolylines = new List<Polyline>();

            var width = CoreRequiements.GetWidthByLevels(region.Levels);
            var depth = CoreRequiements.GetDepthByLevels(region.Levels);

            foreach (var poly in value.ToList())
            {

                if (poly.Points.Any(x => x.WhereIsOn(coreRegion) == WherePointOnPolyline.Inside))
                {

                    // Only vertex-inside pieces face an area floor; with width 3 and depth 5, a
                    // piece under 15 is skipped. Pieces accepted by the midpoint rule below skip
                    // this check.
                    if (poly.CalculateArea() < depth * width)
                        continue;

                    listOfCorePolylines.Add(poly);
                }

                if (listOfCorePolylines.Count == 0)
                {
                    if (poly.GetSegments().Select(x => x.GetPointAtParameter(0.5)).Any(x => x.WhereIsOn(coreRegion) == WherePointOnPolyline.Inside))
                    {
                        listOfCorePolylines.Add(poly);
                    }
                }
            }

            if (listOfCorePolylines.Count == 0)
            {
                foreach (var flat in layoutPolylines.ToList())
                {
                    if (Polyline.CalculateRegionsIntersection(coreRegion, flat).Count() != 0)
                    {
                        listOfCorePolylines.Add(flat);
                    }
                }
            }

            Polyline selectedCore = null;

            if (verifySize)
            {
                // With verifySize, only pieces that meet the core dimension requirements are kept
                // here.
                selectedCore = listOfCorePolylines.
                      Where(core => CoreRequiements.CheckDimensionsRequirements(region.Levels, core))
                     .GroupBy(x => x.GetDistanceTo(PointOnNortWall))
                     .OrderBy(group => group.Key)
                     .SelectMany(group => group.OrderByDescending(y => y.CalculateArea()))
                     .ToList()
                     .FirstOrDefault();
            }
            else
            {
                // Pieces are ordered by distance to the north-wall point, closest first. Grouping
                // merges only exactly equal distances, and within a group the larger area wins.
                selectedCore = listOfCorePolylines
                    .GroupBy(x => x.GetDistanceTo(PointOnNortWall))
                    .OrderBy(group => group.Key)
                    .SelectMany(group => group.OrderByDescending(y => y.CalculateArea()))
                    .ToList()
                    .FirstOrDefault();
            }

            if (selectedCore != null)
            {
                // The chosen piece is removed from the caller's list, so a later call will not
                // select it again.
                layoutPolylines.Remove(selectedCore);
                return selectedCore;
            }
            else
            {
                return null;
            }
        }


        #endregion

    }
}
