/*
 * Classifies the walls of each flat in a building layout and derives flat properties from them.
 * For each flat an outline graph is built from its polygon. Its edges are marked outer where no
 * other flat touches them, and circulation where they overlap a circulation space. An edge lying
 * on the building's merged outline becomes outer and may get direct sun from the south or north
 * side polylines. The graph entry point then turns sunless ordinary flats into storage, picks an
 * access wall per flat and hands the graph to the merge builder. A second entry point runs the
 * outline and façade steps on a bare flat list.
 */
using Newtonsoft.Json;
using NextDesignerElements.Enums;
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Enums;
using CallaNex.Buildings.Kernel.Graph;
using CallaNex.Buildings.Kernel.Settings;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Geometry.Intersection;
using NextDesignerMathematics.GraphTheory;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Buildings.Kernel
{
    public class FlatRelationBuilder
    {
        /// <summary>
        /// Mutates every flat reachable through the segment subgraphs' edge data in place, then
        /// returns whatever the merge builder produces from the same graph.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> Build(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            //Finding all segment regions
            var segmentGraphsToMerge = graph.GetSegmentEnumerator().ToList();

            // Calculate the outlines of the union of the offset segment outlines
            List<Polyline> outlines = Polyline.CalculateRegionsUnion(graph.GetSegmentEnumerator()
                .Select(segmentGraph =>
                {
                    // Each segment subgraph's outline gets the first result of a 0.5 closed offset
                    // before the union. Every union region then gets the second result of another
                    // 0.5 offset.
                    return OutlineBuilder.GetSubGraphOutline(segmentGraph);
                }).ToList().Select(x => x.CreateOffsetsForClosed(0.5).Item1).ToList()).Select(x => x.CreateOffsetsForClosed(0.5).Item2)
                .ToList();

            // When the union yields exactly two regions and the first is closed, the second is
            // replaced by the first result of a 0.2 offset. Any other count leaves the list
            // unchanged.
            if (outlines.Count() == 2 && outlines[0].IsClosed())
            {
                outlines[1] = outlines[1].CreateOffsetsForClosed(0.2).Item1;
            }

            // Stays null when no region has a south polyline. AnalizeExternalFasade then gives
            // every façade edge DirectSun false.
            List<Polyline> outlineWithAccessToSouth = null;
            // Getting all of the regions
            var regions = graph.Edges.Where(x => x != null).Select(x => x.Data.SegmentRegion).ToList();

            // Getting the south outlines
            var ssp = regions
                .Where(x => x != null)
                .Select(x => x.GetSouthPolyline())
                .Where(x => x != null)
                .SelectMany(x => x.GetSegments())
                .ToList();

            if (ssp != null)
            {
                if (ssp != null && ssp.Count() != 0)
                {
                    // South side segments from all segment regions are joined into continuous
                    // polylines, so one midpoint test covers the whole south front.
                    outlineWithAccessToSouth = Polyline.JoinLineSegments(ssp.ToList());
                }
            }

            // Remains null only if there are no segment regions. Otherwise it is joined from
            // whatever north segments exist.
            List<Polyline> outlineWithAccessToNorth = null;

            var pol = regions
                .Where(x => x != null)
                .Select(x => x.GetNorthPolyline())
                .ToList();
            if (pol != null && (pol.Count() != 0))
            {
                outlineWithAccessToNorth = Polyline.JoinLineSegments(pol
                    .Where(x => x != null)
                    .SelectMany(x => x.GetSegments())
                    .ToList());
            }
            // Flats are gathered from every edge of every segment subgraph. All of them share one
            // list, so each flat's wall classification sees all the others.
            var flats = graph.GetSegmentEnumerator()
                .SelectMany(x => x.Edges.SelectMany(edge => edge.Data.Flats)).ToList();

            foreach (var flat in flats)
            {
                // Runs before the façade pass. That pass can only turn walls into outer and set
                // sun flags on top of the neighbour-based classification made here.
                flat.OutlineGraph = FromFlats(flat, flats);
                if (outlines != null)
                {
                    var isSegment = graph.Edges.Any(region => region.Data.SegmentType == SegmentType.Segment);
                    // True when no edge is a corridor. It is passed as the segment flag, which
                    // suppresses the north-side sun check.
                    var direct = graph.Edges.All(region => region.Data.SegmentType != SegmentType.Corridor);
                    var trr = outlines.FirstOrDefault();
                    var s = trr.ToJson();
                    flat.OutlineGraph = AnalizeExternalFasade(flat.OutlineGraph, outlines.ToList(), outlineWithAccessToSouth, outlineWithAccessToNorth, direct);
                    if (flat.SpaceType != SpaceType.Circulation
                        && flat.SpaceType != SpaceType.Core)
                    {
                        // All is true on an edge-less graph, so a flat with no outline edges also
                        // becomes storage.
                        if (flat.OutlineGraph.Edges.All(x => !x.Data.DirectSun))
                        {
                            flat.SpaceType = SpaceType.Storage;
                        }
                    }
                }
            }
            // Runs only after every façade pass, because AnalizeExternalFasade may have turned
            // circulation walls into outer ones. Only walls still marked circulation compete for
            // access.
            foreach (var bfw in flats)
            {
                AnalizeFaltAccess(bfw.OutlineGraph);
            }

            // Runs last, after wall types, sun flags and storage conversions are settled on the
            // flats.
            graph = FlatMergeBuilder.Build(graph);
            return graph;
        }

        /// <summary>
        /// Returns the same list instance with each flat's OutlineGraph replaced. No south or north
        /// outlines are passed, so every DirectSun flag ends up false.
        /// </summary>
        public static List<Flat> Build(List<Flat> flats)
        {
            // Each flat outline is grown outward by 0.1 before the union, so flats sharing a wall
            // fuse into one region. The second result of a 0.1 offset is then taken for each union
            // region.
            var outlines = Polyline.CalculateRegionsUnion(flats.Select(flat => flat.Outline.CreateExternalOffsetForClosed(0.1)).ToList()).Select(x => x.CreateOffsetsForClosed(0.1).Item2).ToList();
            foreach (var flat in flats)
            {
                flat.OutlineGraph = FromFlats(flat, flats);
                if (outlines != null)
                {
                    // Keeps the union regions on which the mean of the flat's deduplicated outline
                    // points is classified as On.
                    var outlinesForFlat = outlines.Where(x => Point.Average(Point.RemoveAbsoluteDuplicates(flat.Outline.Points)).WhereIsOn(x) == WherePointOnPolyline.On).Select(x => x).ToList();
                    if (outlinesForFlat.Count() == 0)
                    {
                        throw new Exception("Couldn't solve flat outline - check if flat is not concave - not supported yet");
                    }
                    flat.OutlineGraph = AnalizeExternalFasade(flat.OutlineGraph, outlinesForFlat);
                    var spaceType = flat.SpaceType;
                    var samplesCount = flat.Samples.Count();
                }
            }
            return flats;
        }

        /// <summary>
        /// Rebuilds the analysed flat's outline as a graph, using all flat outlines as the second
        /// argument of FromPolyline. Other flats are excluded from the neighbour tests by Equals.
        /// </summary>
        public static FlatOutlineGraph<GeometryNode, FlatWallData> FromFlats(Flat analizedFlat, List<Flat> flats)
        {
            var nodes = new List<GeometryNode>();
            var edges = new List<Edge<FlatWallData>>();
            var graph = GraphGeometry<GeometryNode, FlatWallData>.FromPolyline(
                analizedFlat.Outline, flats.Select(x => x.Outline).ToList());
            // Calculating the intersections
            var otherflats = flats.Where(flat => !flat.Equals(analizedFlat));
            foreach (var edge in graph.GetEdgesBreadthFirstSearchOrder())
            {
                // Any earlier wall data on the edge is discarded. Wall type and sun flags start
                // from a fresh FlatWallData each time.
                edge.Data = new FlatWallData();

                var intersectors = new List<(SpaceType space, List<CurveIntersectionRecord> records)>();
                var midPointsIsOnFlats = new List<bool>();
                var wallLine = graph.GetEdgeLine(edge);
                var j = wallLine.ToJson();
                foreach (var other_flat in otherflats)
                {
                    // Only overlap records count as a shared wall. A neighbour that merely crosses
                    // or touches the wall at a point is ignored here.
                    TryIntersect.PolylineLine(other_flat.Outline, wallLine, out var records1);

                    var overlapIntersections = records1.Where(record => record.IsOverlap).ToList();

                    intersectors.Add((other_flat.SpaceType, overlapIntersections));
                    midPointsIsOnFlats.Add(wallLine.GetPointAtParameter(0.5).WhereIsOn(other_flat.Outline) == WherePointOnPolyline.On);
                }

                // A wall becomes outer only when no other flat overlaps it and its midpoint is not
                // on any other flat's outline. Both tests must fail.
                if (intersectors.SelectMany(records => records.records).Count() == 0)
                {
                    if (!midPointsIsOnFlats.Any(x => x))
                    {
                        var ee = graph.GetEdgeLine(edge).ToJson();
                        edge.Data.WallType = WallType.Outer;
                    }

                }
                // Checked after the outer test, so circulation wins. For example, a wall
                // overlapping a circulation flat, or any wall of a circulation flat itself, ends
                // up circulation even if it was just marked outer.
                if (intersectors.Where(record => record.space == SpaceType.Circulation).SelectMany(record => record.records).Count() > 0 || analizedFlat.SpaceType == SpaceType.Circulation)
                {
                    edge.Data.WallType = WallType.Circulation;
                }
            }
            return new FlatOutlineGraph<GeometryNode, FlatWallData>(graph.Nodes, graph.Edges);
        }
        /// <summary>
        /// Updates the given graph in place and returns it. At most one edge is changed.
        /// </summary>
        public static FlatOutlineGraph<GeometryNode, FlatWallData> AnalizeFaltAccess(FlatOutlineGraph<GeometryNode, FlatWallData> analizedGraph)
        {
            // Picks the shortest circulation wall at least as long as the corridor width minus
            // 0.1. With width 1.5 the limit is 1.4, so among circulation walls of 1.2, 1.6 and 3.0
            // the 1.6 wall becomes access. Ties keep breadth-first order.
            var accessEdge =
                analizedGraph.GetEdgesBreadthFirstSearchOrder().ToList().OrderBy(edge => analizedGraph.GetEdgeLine(edge).GetLength() ).ToList()
                .Where(edge => edge.Data.WallType.Equals(WallType.Circulation))
                .Where(edge => analizedGraph.GetEdgeLine(edge).GetLength() >= BuildingGeneratorSettings.Instance.CorridorWidth - 0.1)
                .FirstOrDefault();
            if (accessEdge != null)
            {
                accessEdge.Data.WallType = WallType.Access;
            }
            return analizedGraph;
        }
        /// <summary>
        /// Updates edge data in place. The segment flag, when true, skips the north-side sun check
        /// entirely.
        /// </summary>
        public static FlatOutlineGraph<GeometryNode, FlatWallData> AnalizeExternalFasade(FlatOutlineGraph<GeometryNode, FlatWallData> analizedFlatGraph,
            List<Polyline> outlines, List<Polyline> southOutline = null, List<Polyline> northOutline = null, bool segment = false)
        {
            foreach (var edge in analizedFlatGraph.GetEdgesBreadthFirstSearchOrder())
            {
                var intersectors = new List<CurveIntersectionRecord>();

                var wallLine = analizedFlatGraph.GetEdgeLine(edge);
                foreach (var outline in outlines)
                {
                    TryIntersect.PolylineLine(outline, wallLine, out var records1);
                    intersectors.AddRange(records1);
                }

                // An edge that overlaps none of the outlines gets DirectSun false and keeps its
                // existing wall type.
                if (intersectors.Where(record => record.IsOverlap).ToList().Count == 0)
                {
                    edge.Data.DirectSun = false;
                    continue;
                }
                if (edge.Data.WallType != WallType.Outer)
                    edge.Data.WallType = WallType.Outer;

                // Sun exposure is decided by whether the wall's midpoint lies on a side segment.
                // The whole wall is not tested.
                var checkPoint = wallLine.GetMiddlePoint();
                if (southOutline != null)
                {
                    // Check if point on line
                    edge.Data.DirectSun = southOutline.Select(outline => outline.GetSegments()).SelectMany(g => g)
                    .Any(g => checkPoint.IsOnLine(g));
                }
                else
                {
                    edge.Data.DirectSun = false;
                }
                if (northOutline != null)
                {
                    // The north check applies only when the south test failed, so a wall on both
                    // sides keeps its south result.
                    if (edge.Data.DirectSun == false && !segment)
                    {
                        // Walls that are not north-oriented stay sunless even if their midpoint
                        // lies on the north polyline.
                        if (Axis.IsNorthOriented(wallLine))
                        {
                            edge.Data.DirectSun = northOutline.Select(outline => outline.GetSegments()).SelectMany(g => g)
                            .Any(i => checkPoint.IsOnLine(i));
                        }
                        else
                        {
                            edge.Data.DirectSun = false;
                        }
                    }
                }
            }
            return analizedFlatGraph;
        }
        /// <summary>
        /// Reads the south and north side polylines of the given segment region once. It then walks
        /// the outer walls in breadth-first order and returns the same graph instance.
        /// </summary>
        public static FlatOutlineGraph<GeometryNode, FlatWallData> AnalizeFasadeOrientation(FlatOutlineGraph<GeometryNode, FlatWallData> analizedFlatGraph, SegmentRegion segmentRegion)
        {
            Polyline southSidePolyline = segmentRegion.GetSouthPolyline();
            Polyline northSidePolyline = segmentRegion.GetNorthPolyline();
            foreach (var edge in analizedFlatGraph.GetEdgesBreadthFirstSearchOrder())
            {
                // Check only outer walls
                if (edge.Data.WallType != WallType.Outer) continue;
                var wallLine = analizedFlatGraph.GetEdgeLine(edge);
                var x = southSidePolyline.GetSegments().Any(side => wallLine.GetMiddlePoint().IsOnSegment(side));
                var xx = northSidePolyline.GetSegments().Any(side => wallLine.GetMiddlePoint().IsOnSegment(side));

            }
            return analizedFlatGraph;
        }
    }
}
