/*
 * Turns built segment regions into solved layouts. The graph overload walks the subgraphs, finds
 * each one's first edge in graph.Edges and replaces the SegmentRegion stored on that edge with the
 * result of the region overload. The region overload dispatches on the region type to the
 * corridor, corner, segment or end solver. Edges that carry no region are skipped, and the same
 * graph instance is returned.
 */
using System;
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Enums;
using System.Linq;
using CallaNex.Buildings.Kernel.Graph;
using NextDesignerElements;
using CallaNex.Buildings.Kernel.Goals;
using static System.Math;
using NextDesignerMathematics.GraphTheory;
using CallaNex.Buildings.Kernel.Settings;
using NextDesignerElements.Enums;
using NextDesignerGeometry.Geometry.Intersection;

namespace CallaNex.Buildings.Kernel
{
    public class RegionSolver
    {
        [Obsolete]
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> Solve_Obsolete(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            // Reads the structure targets from the FlatGoals singleton rather than taking them as
            // arguments, then solves each edge's region in place.
            var targetStructureRatio = FlatGoals.Instance.StructureRatioTarget;
            var currentStructure = FlatGoals.Instance.StructureCurrent;
            foreach (var subGraphRecords in graph.GetEdgeEnumeratorWithNeighbours2())
            {
                var subgraphRecord = subGraphRecords.Item1;
                var index = graph.Edges.IndexOf(subgraphRecord.edge);
                var item = graph.Edges[index];
                if (subgraphRecord != null)
                {
                    if (subgraphRecord.edge.Data.SegmentRegion != null)
                    {
                        subgraphRecord.edge.Data.SegmentRegion = Solve(subgraphRecord.edge.Data.SegmentRegion, targetStructureRatio, currentStructure);
                        var pl = subgraphRecord.edge.Data.SegmentRegion.Layout.Cores.FirstOrDefault();
                        pl.ToJson();
                    }
                }
            }
            return graph;
        }

        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> Solve(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph, StructureRatio targetStructureRatio, Structure currentStructure)
        {
            // Only the first edge of each subgraph is looked up, so the region is expected to sit
            // on that edge, which is where SegmentRegionBuilderGraphBased.Build stores it.
            foreach (var subgraph in graph.GetSubGraphEnumerator(false))
            {
                var index = graph.Edges.IndexOf(subgraph.Edges[0]);
                var item = graph.Edges[index];
                if (item.Data.SegmentRegion != null)
                {
                    item.Data.SegmentRegion = Solve(item.Data.SegmentRegion, targetStructureRatio, currentStructure);
                }
            }
            return graph;
        }

        public static SegmentRegion Solve(SegmentRegion region, StructureRatio targetStructureRatio, Structure currentStructure)
        {
            // Only the corridor solver receives the structure ratio and the current structure;
            // Tower regions throw NotImplementedException and any other type throws
            // ArgumentException.
            switch (region.GetRegionType())
            {
                case RegionType.Corridor:
                    return CorridorRegionSolver.Solve(region, targetStructureRatio, currentStructure);
                case RegionType.Corner:
                    return CornerRegionSolver.Solve(region);
                case RegionType.Segment:
                    return SegmentRegionSolver.Solve(region);
                case RegionType.End:
                    return EndRegionSolver.Solve(region);
                case RegionType.Tower:
                    throw new NotImplementedException();
                default:
                    throw new ArgumentException("Wrong EndFlatType");
            }
        }
    }
}
