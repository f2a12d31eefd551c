/*
 * Lays out the interior of a corner-shaped SegmentRegion. Solve classifies the corner of the
 * region's axis and hands the region to one of three solvers. Each solver builds a corridor,
 * splits the outline into cells, picks a core when the region has vertical communication, and
 * writes a Layout back onto the same region object it returns. The sharp solver also reads the
 * global ChamferCorners setting and may rewrite region.Axi first. The utilities below cut an
 * outline with a line through the single Corner division node and merge intersection parameters
 * that lie within tolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CallaNex.Buildings.Kernel.Enums;
using CallaNex.Buildings.Kernel.Elements;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Geometry.Intersection;
using NextDesignerGeometry.Enums;
using CallaNex.Buildings.Kernel.Settings;
using CallaNex.Buildings.Kernel.Graph;
using NextDesignerGeometry.Extensions;
using CallaNex.Buildings.Kernel.Goals;
using CallaNex.Solvers;

namespace CallaNex.Buildings.Kernel
{
    /// <summary>
    /// Class for solving SegmentRegion with corner shape
    /// </summary>
    public class CornerRegionSolver
    {
        /// <summary>
        /// Solve Corner SegmentRegioun and calculate Layout of spaces
        /// </summary>
        /// <param name="region">corner shaped SegmentRegion</param>
        /// <returns>solved corner SegmentRegion</returns>
        public static SegmentRegion Solve(SegmentRegion region)
        {
            // The axis alone decides the branch; any classification outside the three handled
            // values is rejected with an ArgumentException rather than falling back to one of the
            // solvers.
            switch (Axis.GetCornerSharpensType(region.Axi))
            {
                case CornerSharpnes.Regular:
                    {
                        return SolveRegularAngleType(region);
                    }
                case CornerSharpnes.NotSharp:
                    {
                        return SolveNotSharpAngleType(region);
                    }
                case CornerSharpnes.Sharp:
                    {
                        return SolveSharpAngleType(region);
                    }
                default:
                    {
                        throw new System.ArgumentException("wrong region type");
                    }
            }
        }


        /// <summary>
        /// Solve Standard Corner - NSE
        /// </summary>
        /// <param name="region">corner shaped SegmentRegion</param>
        /// <returns>solved corner SegmentRegion</returns>
        public static SegmentRegion SolveRegularAngleType(SegmentRegion region)
        {
            var axi = new Polyline(region.Axi.Points);

            var cells = new List<Polyline>();
            var separators = new List<Polyline>();
            var cores = new List<Polyline>();
            var regions = new List<SegmentRegion>();

            // The same helper is called twice: false yields the corridor kept as a separator, and
            // true yields the inner outline that is subtracted from region.Outline so the
            // remaining pieces become the cells.
            Polyline corridor = Circulation.CreateSimpleCorridor(region, false);
            separators.Add(corridor);
            Polyline innerOutline = Circulation.CreateSimpleCorridor(region, true);
            cells = Polyline.CalculateRegionsDifference(region.Outline, innerOutline);


            Layout layout;

            if (region.HasVerticalComuniaction())
            {
                Polyline northPolyline = region.GetNorthPolyline();
                Polyline southPolyline = region.GetSouthPolyline();

                // Build core for normal situation.
                Polyline core = null;

                // True when there is no south polyline at all, or when both the south and north
                // polylines are single segments whose start orientations differ (south starts
                // north-oriented, north does not). Only in that case is the dedicated NS core
                // builder tried.
                bool unsupportedNSCore = southPolyline == null ||
                                        (southPolyline.GetSegments().Count == 1 &&
                                         northPolyline?.GetSegments().Count == 1 &&
                                         Axis.IsStartNorthOriented(southPolyline) &&
                                                    !Axis.IsStartNorthOriented(northPolyline)); // stitched core

                if (unsupportedNSCore)
                {
                    try
                    {
                        core = CoreBuilder.BuildRegularNSCore(region);

                        // BuildRegularNSCore may return null; then cores stays empty and the
                        // fallback below picks a core from the layout instead.
                        if (core != null)
                        {
                            // Divide the remaining part of outline into pieces.
                            var regionPiece = cells.Where(x => core.ToInterval3D().GetCenter().WhereIsOn(x) == WherePointOnPolyline.Inside).Select(x => x).SingleOrDefault();
                            cells.Remove(regionPiece);

                            var outlineDivided = Polyline.CalculateRegionsDifference(regionPiece, core);

                            cells.AddRange(outlineDivided);

                            // The core is clipped to the cell it was placed in, so the stored core
                            // never reaches past that cell; SingleOrDefault throws if the
                            // intersection yields several pieces.
                            core = Polyline.CalculateRegionsIntersection(core, regionPiece).SingleOrDefault();
                            cores.Add(core);
                        }

                    }
                    catch (Exception e)
                    {
                        // Any failure in building, locating or clipping the core surfaces as this
                        // one generic message; the inner exception is not attached.
                        throw new Exception($"couldn't fit core");
                    }
                }

                // Reached both when the NS builder was not tried and when it returned null. cells
                // is passed by ref, so SelectCoreFromLayout can replace the cell list that goes
                // into the Layout.
                if (cores.Count == 0)
                {
                    // If there is no core yet, check normal configuration.
                    cores.Add(Circulation.SelectCoreFromLayout(region, ref cells, separators, false));
                }
            }


            //wrap it up
            layout = new Layout(cells, separators, cores, region.GetOrientation());
            region.Layout = layout;
            return region;
        }


        #region SharpAngleType

        /// <summary>
        /// Solve sharp-angle shaped SegmentRegion S orientation
        /// </summary>
        /// <param name="region">sharp shape SegmentRegion</param>
        /// <returns>solved sharp shape SegmentRegion</returns>
        public static SegmentRegion SolveSharpAngleType(SegmentRegion region)
        {
            //init lists
            var zones = new List<Polyline>();
            var separators = new List<Polyline>();
            var regions = new List<SegmentRegion>();

            //create bytpass corridor
            if (BuildingGeneratorSettings.Instance.ChamferCorners)
            {
                // With chamfering on, region.Axi is overwritten on the caller's object before the
                // corridor is built, so the corridor and inner outline follow the changed axis.
                region.Axi = Axis.MakeCorner(region.Axi);
            }

            Polyline corridor = Circulation.CreateSimpleCorridor(region, false);
            separators.Add(corridor);
            Polyline innerOutline = Circulation.CreateSimpleCorridor(region, true);
            // The zones are the outline minus the inner outline, the same split used for the
            // regular corner.
            zones = Polyline.CalculateRegionsDifference(region.Outline, innerOutline);
            separators.Add(corridor);


            var cores = new List<Polyline>();
            if (region.HasVerticalComuniaction())
            {
                // Same core selection as the regular corner's fallback, but called with true as
                // the last argument.
                cores.Add(Circulation.SelectCoreFromLayout(region, ref zones, separators, true));
            }

            var layout = new Layout(zones, separators, cores, region.GetOrientation());
            region.Layout = layout;
            return region;
        }

        #endregion

        #region NotSharpAngleType

        /// <summary>
        /// Solve N|S shape of SegmentRegion with high level NotSharpAngle
        /// </summary>
        /// <param name="region">corner shape N|S SegmentRegion</param>
        /// <returns>solved corner shape N|S SegmentRegion</returns>
        private static SegmentRegion SolveNotSharpAngleType(SegmentRegion region)
        {
            var polyline = new Polyline(region.Axi.Points);

            //initialize variables
            var regionsAll = new List<Polyline>(); //outline Divided
            var separators = new List<Polyline>();
            var regions = new List<SegmentRegion>();
            Polyline corridor = null;

            var splitedOutline = new List<Polyline>();
            // When the axis segments share an orientation, the cells come from subtracting a
            // bypass corridor. Otherwise the corridor itself, slightly offset, is subtracted.
            if (Axis.IsAxisInSameOrientation(region.Axi) /*parallel division*/)
            {
                //division graph is like L
                if (region.DivisionNodes.First().Division != DivisionType.End || region.DivisionNodes.Last().Division != DivisionType.End) //the ends are able to be from 2 sides
                {
                    // Reached when at least one end node is not an End division; both ends must
                    // then be Corner nodes. For example, first=Corner and last=End throws. When
                    // both ends are End, neither inner branch runs, splitedOutline stays empty and
                    // corridor stays null.
                    if (region.DivisionNodes.First().Division == DivisionType.Corner && region.DivisionNodes.Last().Division == DivisionType.Corner)
                    {
                        corridor = Circulation.CreateSimpleCorridor(region, false);
                        Polyline bypassCorridor = Circulation.CreateSimpleCorridor(region, true);
                        // If the first axis segment does not face north, both corridors are
                        // rebuilt on the north facade, replacing the simple ones created just
                        // above.
                        if (!Axis.IsNorthOriented(region.Axi.GetSegments().First()))
                        {
                            corridor = Circulation.CreateCorridorOnNothFasade(region, false);
                            bypassCorridor = Circulation.CreateCorridorOnNothFasade(region, true);
                        }

                        // Every piece of the difference is kept as a cell unchanged.
                        var resultPolygon = Polyline.CalculateRegionsDifference(region.Outline, bypassCorridor);
                        foreach (var d in resultPolygon)
                        {
                            // GetCuttingLine throws unless exactly one division node is a Corner,
                            // so it is only called in that case; its result is not used.
                            Line cutPipe = region.DivisionNodes.Count(x => x.Division == DivisionType.Corner) == 1 ? GetCuttingLine(region, true) : null;
                            splitedOutline.Add(d);
                        }
                    }
                    else
                    {
                        throw new System.Exception("Impossible NotSharpCornerType");
                    }
                }
            }
            else
            {
                corridor = Circulation.CreateSimpleCorridor(region, false);
                // Item1 is the first result of offsetting the closed corridor by 0.01. Subtracting
                // it instead of the bare corridor widens the cut slightly around the corridor.
                splitedOutline = Polyline.CalculateRegionsDifference(region.Outline, corridor.CreateOffsetsForClosed(0.01).Item1);

            }

            regionsAll = splitedOutline;
            separators.Add(corridor);

            // Pieces that cross themselves are replaced by the first non-intersecting part that
            // passes IsValid(0.1). First throws if no part passes.
            for (int i = 0; i < regionsAll.Count(); i++)
            {
                Polyline polygon = regionsAll[i];
                if (TryIntersect.PolylineSelf(polygon, out List<CurveIntersectionRecord> selfIntersections))
                {
                    regionsAll[i] = polygon.GetNonIntersectingParts().Where(x => x.IsValid(0.1)).Select(x => x).First();
                }
            }

            var cores = new List<Polyline>();
            if (region.HasVerticalComuniaction())
            {
                // The core is the largest-area cell that meets the dimension requirements for the
                // region's levels. If no cell qualifies, FirstOrDefault gives null, and that null
                // is still added to cores.
                Polyline core = regionsAll.
                    Where(x => CoreRequiements.CheckDimensionsRequirements(region.Levels, x)).
                    OrderByDescending(x => x.CalculateArea()).
                    FirstOrDefault();
                cores.Add(core);
            }

            var layout = new Layout(regionsAll, separators, cores, region.GetOrientation());
            region.Layout = layout;

            return region;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Returns cuting line based on corner division node
        /// </summary>
        /// <param name="region">selected segment region</param>
        /// <returns>cutLine</returns>
        private static Line GetCuttingLine(SegmentRegion region, bool extendBothEnds = false)
        {
            Line cutLine;
            // Exactly one Corner division node is required. With zero or several corners there is
            // no single point to cut from.
            if (region.DivisionNodes.Where(x => x.Division == DivisionType.Corner).Count() != 1)
            {
                throw new System.ArgumentException("Not supporrted SegmentRegion");
            }

            List<Polyline> polylines = new List<Polyline>();
            List<Polyline> output = new List<Polyline>();
            var cornerPoint = region.DivisionNodes.Where(x => x.Division == DivisionType.Corner).Single().Point;
            // The chord runs between the first and last division nodes. The cut direction points
            // from the corner toward the chord's midpoint. Example: corner (0,0), ends (10,0) and
            // (0,10) give midpoint (5,5), so the cut runs along the diagonal.
            var axi = new Line(region.DivisionNodes.First().Point, region.DivisionNodes.Last().Point);
            var intersection = new Vector(cornerPoint, axi.GetMiddlePoint());
            // Each ray is turned into a Line with ToLine(50), starting at the corner point.
            cutLine = new Ray(cornerPoint, intersection).ToLine(50);

            // With extendBothEnds, a second ray is cast in the reversed direction. The result
            // joins the far ends of both rays, so the line passes through the corner instead of
            // starting at it.
            if (extendBothEnds)
            {
                Line secondLine = new Ray(cornerPoint, intersection.GetReversed()).ToLine(50);
                cutLine = new Line(cutLine.EndPoint, secondLine.EndPoint);
            }
            return cutLine;
        }

        /// <summary>
        /// Divide Outline Polygon and Polyline with cutLine
        /// </summary>
        /// <param name="outline">Polygon of Outline polygon</param>
        /// <param name="cutLine">cutLine</param>
        /// <returns>dividedRegions</returns>
        private static List<Polyline> PolylineDivideWithLine(Polyline outline, Line cutLine)
        {
            List<Point> intersectionPoints;
            List<double> param = new List<double>();
            List<CurveIntersectionRecord> intersections = new List<CurveIntersectionRecord>();
            // If the line misses the outline, param stays empty and param.First() below throws
            // InvalidOperationException.
            if (TryIntersect.PolylineLine(outline, cutLine, out intersections))
            {
                intersectionPoints = intersections.Select(x => x.IntersectionPoint).ToList();
                // Intersection points are de-duplicated in tolerance and each kept point is mapped
                // back to the ParameterA of its record via IndexOf in the original point list. The
                // parameters are then de-duplicated again.
                param = Point.RemoveDuplicatesInTolerance(intersectionPoints).Select(point => intersections.ElementAt(intersectionPoints.IndexOf(point)).ParameterA).ToList();
            }

            param = RemoveDuplicatesInTolerance(param);
            param.Sort();

            // Only the smallest and largest parameters are used. The outline between them becomes
            // one closed piece, and the part wrapping from the largest back to the smallest
            // becomes the other. Any intermediate intersections are ignored.
            Polyline regionA = outline.GetSubsegmentBetweenParameters(param.First(), param.Last());
            regionA.Close();
            Polyline regionB = outline.GetSubsegmentBetweenParameters(param.Last(), param.First());
            regionB.Close();
            return new List<Polyline>() { regionA, regionB };
        }

        /// <summary>
        /// Is used for corner ends
        /// </summary>
        private static List<Polyline> CornerRegionsDivideDiagonaly(Polyline outline, Line cutLine)
        {
            List<Point> intersectionPoints;
            List<double> param = new List<double>();
            List<CurveIntersectionRecord> intersections = new List<CurveIntersectionRecord>();
            if (TryIntersect.PolylineLine(outline, cutLine, out intersections))
            {
                intersectionPoints = intersections.Select(x => x.IntersectionPoint).ToList();
                param = Point.RemoveDuplicatesInTolerance(intersectionPoints).Select(point => intersections.ElementAt(intersectionPoints.IndexOf(point)).ParameterA).ToList();
            }

            // Zero intersections means the cut line does not reach the outline at all.
            if (param.Count() == 0)
            {
                throw new System.Exception("Could not create flats in SegmentRegion - try simplifing axis first");


            }

            // More than three distinct intersection points are rejected before any splitting.
            if (param.Count() > 3)
            {
                outline.ToJson();
                throw new System.Exception("Could not create flats in SegmentRegion - unexpected");
            }

            param = RemoveDuplicatesInTolerance(param);
            param.Sort();
            // The two pieces are cut at outline parameters 0 and 2 and from 2 back to 0. The
            // sorted intersection parameters are not used in these calls.
            Polyline regionA = outline.GetSubsegmentBetweenParameters(0, 2);
            regionA.Close();
            Polyline regionB = outline.GetSubsegmentBetweenParameters(2, 0);
            regionB.Close();
            return new List<Polyline>() { regionA, regionB };
        }

        /// <summary>
        /// Is able to Divide Polyline based ob deglomerated graph node. The graph node has to be Corner
        /// </summary>
        /// <param name="region">SegmentRegion</param>
        /// <returns>DividedRegionPolyline</returns>
        private static List<Polyline> CornerRegionsDivideDiagonaly(SegmentRegion region)
        {
            // The cut line is extended both ways through the corner, so it can cross the outline
            // on both sides of the corner node.
            Line cutLine = GetCuttingLine(region, true);
            return CornerRegionsDivideDiagonaly(region.Outline, cutLine);
        }

        /// <summary>
        /// Remove param in tolerance
        /// </summary>
        /// <param name="param">param of intersection</param>
        /// <returns>List<double></returns>
        public static List<double> RemoveDuplicatesInTolerance(List<double> param)
        {
            // An empty input returns a new empty list instead of failing on param[0].
            if (param.Count == 0)
            {
                return new List<double>();
            }

            // The first value is always kept. Each later value is compared with every value kept
            // so far, not just the previous one, so unsorted input is handled and the original
            // order is preserved.
            List<double> resultParam = new List<double>() { param[0] };
            for (int i = 1; i < param.Count; i++)
            {
                bool isOriginalParam = false;
                foreach (var item in resultParam)
                {
                    // Matching uses ToleranceEquals with its default tolerance. For example, if it
                    // treats 0.5 and 0.5000001 as equal, then [0.5, 1.0, 0.5000001, 2.0] becomes
                    // [0.5, 1.0, 2.0].
                    if (param[i].ToleranceEquals(item))
                    {
                        isOriginalParam = true;
                    }
                }
                if (isOriginalParam == false)
                {
                    resultParam.Add(param[i]);
                }
            }
            return resultParam;
        }

        #endregion
    }
}
