/*
 * Turns the layouts stored on a building graph's segment regions into typed Flat objects.
 * Build(graph) first regenerates each edge's Flats from its SegmentRegion. Once every edge is
 * filled in, it asks each flat to update its type and then lets segments with no Core space adjust
 * a core through Circulation. Build(region) converts a layout's flat divisions, circulation and
 * core outlines into Flats, typing the divisions with GetFlatType. That classification reads the
 * outline area projected onto world XY against FlatGoalArea and, when FlatGoals enables it,
 * refines the type through single- or double-sided dimension checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Data;
using CallaNex.Buildings.Kernel.Elements;
using NextDesignerElements.Enums;
using Geometry = CallaNex.Buildings.Kernel.Extensions.Geometry;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Solvers;
using CallaNex.Buildings.Kernel.Graph;
using NextDesignerMathematics.GraphTheory;
using CallaNex.Buildings.Kernel.Goals;
using CallaNex.Buildings.Kernel.Settings;
using CallaNex.Buildings.Kernel.Enums;

namespace CallaNex.Buildings.Kernel
{
    public class FlatBuilder
    {
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> Build(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            foreach (var subgraphSpider in graph.GetEnumeratorRecordBSF())
            {
                var toRemove = subgraphSpider.edge.Data.Flats
                    .Where(flat => flat.SpaceType == SpaceType.CoreProto).ToList();
            }

            // Only the parent edge of each tuple is used here, and edges whose SegmentRegion is
            // null keep the Flats they already had.
            foreach (var (parent, current, neighbour) in graph.GetEdgeEnumeratorWithNeighbours())
            {
                if (parent.edge.Data.SegmentRegion != null)
                {

                   parent.edge.Data.Flats = Build(parent.edge.Data.SegmentRegion);

                }
            }



            // Types are refreshed in a separate breadth-first pass so that every edge holds its
            // new Flats before any UpdateFlatType call runs.
            graph.GetEdgesBreadthFirstSearchOrder().ToList().ForEach(edge => {

                edge.Data.Flats.ToList().ForEach(flat => flat.UpdateFlatType(true));

            })
            ;

            
            // The core check runs last because it inspects the freshly built and typed flats.
            graph = AddCoreIfNeeded(graph);

            return graph;
        }


        private static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> AddCoreIfNeeded(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            foreach (var seg in graph.GetSegmentEnumerator())
            {
                // Only segments with no Core-typed space on any edge are treated as lacking a
                // core.
                if (seg.Edges.All(x=> x.Data.Flats.All(flat => flat.SpaceType != SpaceType.Core)))
                {
                    // Corner edges are left out, so their regions are neither searched for a core
                    // nor adjusted.
                    var region = seg.Edges.Where(x => x.Data.SegmentType != SegmentType.Corner).Select(x => x.Data.SegmentRegion);

                    // cores is a lazy query, and SelectCoreFromLayout runs for each region only
                    // when the condition below counts the non-null results.
                    var cores = region.Select(x =>
                       Circulation.SelectCoreFromLayout(x,false));
                    var longest = Polyline.JoinLineSegments(seg.Edges.Select(x => graph.GetEdgeLine(x)).ToList())
                        .OrderByDescending(x=>x.GetLength());

                    // AdjustCore is tried on every non-corner region only when at least one region
                    // yields a core. An exception from one region is swallowed and the loop moves
                    // on to the next.
                    if (cores.Where(x=>x!=null).Count() > 0 && cores!=null)
                    {
                        foreach (var r in region)
                        {
                            try
                            {
                                Circulation.AdjustCore(r);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

               
            }


            return graph;
        }

        /// <summary>
        /// A region with no Layout yields an empty list rather than null.
        /// </summary>
        public static List<Flat> Build(SegmentRegion region)
        {
            var flats = new List<Flat>();

            if (region.Layout == null)
            {
                return flats;
            }


            // Only division outlines valid at tolerance 0.0001 become flats. Each takes its
            // sidedness from the region's OnSidedFlats, which EndRegionSolver sets, and its
            // orientation from the region.
            foreach (var polyline in region.Layout.FaltDivisions)
            {
                if (polyline.IsValid(0.0001))
                {
                    var flat = new Flat();
                    flat.Outline = polyline;
                    flat.IsOneSided = region.OnSidedFlats;
                    flat.Orientation = region.GetOrientation();
                    // SpaceType must be set before GetPossibleFlatTypes, which returns early on
                    // Circulation and Core.
                    flat.SpaceType = GetFlatType(flat);
                    flat.FlatTypesPossible = GetPossibleFlatTypes(flat);
                    flats.Add(flat);
                }

            }

            // Circulation outlines are typed directly and marked one-sided, with no area
            // evaluation and no possible-type list.
            foreach (var polyline in region.Layout.Circulation)
            {
                if (polyline.IsValid(0.0001))
                {
                    var flat = new Flat();
                    flat.Outline = polyline;
                    flat.IsOneSided = true;
                    flat.Orientation = region.GetOrientation();
                    flat.SpaceType = SpaceType.Circulation;

                    flats.Add(flat);

                }
            }

            // Null core entries are skipped, and a looser validity tolerance of 0.01 applies here.
            foreach (var polyline in region.Layout.Cores.Where(x =>x !=null))
            {
                if (polyline.IsValid(0.01))
                {
                    var flat = new Flat();
                    flat.Outline = polyline;
                    flat.IsOneSided = true;
                    flat.Orientation = region.GetOrientation();
                    // Core outlines are typed Core, the same type AddCoreIfNeeded looks for to
                    // decide a segment already has a core.
                    flat.SpaceType = SpaceType.Core;

                    flats.Add(flat);

                }
            }

            return flats;
        }



        /// <summary>
        /// Unlike the region overload, this one leaves FlatTypesPossible unset and takes sidedness
        /// and orientation from the caller.
        /// </summary>
        public static Flat Build(Polyline flatPolyline, Vector flatOrientation, bool isOneSided)
        {
            var flat = new Flat
            {
                Outline = flatPolyline,
                IsOneSided = isOneSided,
                Orientation = flatOrientation
            };
            

            flat.SpaceType = GetFlatType(flat);


            return flat;
        }

        public static Flat BuildCirculationFlat(Polyline flatPolyline)
        {
            var flat = new Flat();
            flat.Outline = flatPolyline;
            flat.SpaceType = SpaceType.Circulation;

            // Orientation starts as the reversed direction of the longest edge, the last one among
            // equally long edges. If that lands in quadrant III or IV, the unreversed direction is
            // used instead: a longest edge of (10,2) reverses to (-10,-2) in quadrant III, so
            // (10,2) is kept.
            var orienta = flat.Outline.GetSegments().OrderBy(x => x.GetLength()).Last().Vector.GetReversed();

            if (Geometry.GetPlaneQuadrant(orienta) == PlaneQuadrant.IV ||
                    Geometry.GetPlaneQuadrant(orienta) == PlaneQuadrant.III)
                orienta = flat.Outline.GetSegments().OrderBy(x => x.GetLength()).Last().Vector;

            flat.Orientation = orienta;

            flat.SetDimensionsBBOX();
            return flat;
        }

        /// <summary>
        /// Returns a single type, but only for Circulation, Core, CoreProto or None. Any other
        /// area-based type gives an empty list.
        /// </summary>
        public static List<SpaceType> GetPossibleFlatTypes(Flat flat)
        {
            var flatTypes = new List<SpaceType>();


            flat.SetDimensionsBBOX();

            if (flat.SpaceType == SpaceType.Circulation)
            {
                flatTypes.Add(SpaceType.Circulation);
                return flatTypes;
            }

            if (flat.SpaceType == SpaceType.Core)
            {
                flatTypes.Add(SpaceType.Core);
                return flatTypes;
            }

            var flatType = SpaceType.None;

            // Unlike in GetFlatType, an exception from the area evaluation is not caught here and
            // reaches the caller.
            flatType = EvaluateSpaceTypeByAreas(flat.Outline);

            if (flatType == SpaceType.CoreProto)
            {
                flatTypes.Add(SpaceType.CoreProto);
                return flatTypes;
            }

            if (flatType == SpaceType.None)
            {
                flatTypes.Add(SpaceType.None);
                return flatTypes;
            }
            
            return flatTypes;


        }

        public static SpaceType GetFlatType(Flat flat)
        {               
                flat.SetDimensionsBBOX();

                // Circulation and Core keep the type already assigned; only other flats are
                // classified by area.
                if (flat.SpaceType == SpaceType.Circulation)
                {
                    return SpaceType.Circulation;
                }

                if (flat.SpaceType == SpaceType.Core)
                {
                    return SpaceType.Core;
                }

                var flatType = SpaceType.None;
            // If the area evaluation throws, flatType stays None and the method returns None.
            try
            {
                flatType = EvaluateSpaceTypeByAreas(flat.Outline);
            }
            catch (Exception ex)
            {
                var dump = flat.Outline.ToJson();

                var valid = flat.Outline.IsValid(0.1);


                var zx = ex.ToString();
            }


                // CoreProto and None come straight from the area lookup and skip the dimension
                // checks.
                if (flatType == SpaceType.CoreProto)
                {
                    return SpaceType.CoreProto;
                }

                if (flatType==SpaceType.None)
                {
                return SpaceType.None;
                }

            // Other area-derived types go through a dimension check only when
            // CheckFlatDimensionsRequiements is on, and the flat's IsOneSided chooses between the
            // single- and double-sided goal sets.
            if (FlatGoals.Instance.CheckFlatDimensionsRequiements)
            {
                if (flat.IsOneSided)
                {
                    flatType = EvaluateFlatTypeDimensionsOneSided(flatType, flat.ToValue2D());
                }
                else
                {
                    flatType = EvaluateFlatTypeDimensionsTwoSided(flatType, flat.ToValue2D());
                }
            }

            return flatType;
        }

        private static List<SpaceType> EvaluateSpaceTypesByAreas(Polyline polyline)
        {           
            var points = new List<Point>();
            points =  Point.CreateProjection(polyline.Points, Plane.CreateWorldXY());

            return FlatGoalArea.Instance.GetByArea(new Polyline(points).CalculateArea());          
        }

        /// <summary>
        /// Points are projected onto the world XY plane before the area is taken, so only the plan
        /// footprint is measured whatever the Z values are.
        /// </summary>
        private static SpaceType EvaluateSpaceTypeByAreas(Polyline polyline)
        {

            var points = new List<Point>();
            points = Point.CreateProjection(polyline.Points, Plane.CreateWorldXY());


            return FlatGoalArea.Instance.GetByAreaObsolete(new Polyline(points).CalculateArea());
        }

        private static SpaceType EvaluateFlatTypeDimensionsOneSided(SpaceType faltType, Value2D value)
        {
            return FlatGoalsSingleSided.Instance.CheckDimensionsRequirements(faltType, value);         
        }

        private static SpaceType EvaluateFlatTypeDimensionsTwoSided(SpaceType faltType, Value2D value)
        {
            return FlatGoalsDoubleSided.Instance.CheckDimensionsRequirements(faltType, value);         
        }
    }

}
