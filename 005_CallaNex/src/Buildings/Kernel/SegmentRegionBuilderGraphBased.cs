/*
 * Builds a SegmentRegion for every subgraph of a division graph and stores it on that subgraph's
 * first edge in the source graph. Each subgraph is first rebuilt in node order. Its outline
 * polyline is then offset with per-edge offsets to get the inner boundary. A new graph with
 * sequentially renumbered edges is packed into the region together with both outlines.
 */
using System.Collections.Generic;
using System.Linq;
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Buildings.Kernel.Graph;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.GraphTheory;


namespace CallaNex.Buildings.Kernel
{
    /// <summary>
    /// Builds regions with division graph as input
    /// </summary>
    public class SegmentRegionBuilderGraphBased
    {
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> Build(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            foreach (var item in graph.GetSubGraphEnumerator(false))
            {
                var actualRegion = BuildSegmentRegion(BuildingGraph<BuildingDivisionNode, BuildingEdgeData>.CreateGraphBasedOnNodesOrder(item));
                var index = graph.Edges.IndexOf(item.Edges[0]);
                // EdgeIndex ties the region to the position in graph.Edges of the edge that holds
                // it.
                actualRegion.EdgeIndex = index;
                graph.Edges[index].Data.SegmentRegion = actualRegion;
            }

            return graph;
        }

        public static SegmentRegion BuildSegmentRegion(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            var outline = graph.ToPolyline();
            var offset = graph.Edges.FirstOrDefault().Data.Offset;
            var offsets = graph.Edges.Select(x => x.Data.Offset).ToList();
            // One offset per edge, in edge order, lets each side of the outline move by its own
            // distance; the OffsetBothSides flag of the first edge applies to the whole outline.
            var offsetInside = OutlineBuilder.Build(outline, offsets, graph.Edges.FirstOrDefault().Data.OffsetBothSides);
            var json = offsetInside.ToJson();

            offsetInside = offsetInside.GetSimplified(0.01);

            offsetInside = offsetInside.FixPoylineOrder(outline);
            
            //Remove provles on edges of the region
            if (offsetInside.Points.Count() > 5)
            {
                // Growing the polyline by 0.01 and shrinking it back by 0.01 drops features
                // narrower than that tolerance. Near-duplicate points are then removed, and the
                // ring is closed and simplified with the looser 0.02 tolerance.
                offsetInside = new Polyline(Point.RemoveDuplicatesInTolerance(offsetInside.GetOffset(0.01, true).GetOffset(-0.01, true).Points));
                offsetInside.Close();
                offsetInside = offsetInside.GetSimplified(0.02);
            }
         
            var nodes = new List<BuildingDivisionNode>();
            var edges = new List<Edge<BuildingEdgeData>>();
            nodes.AddRange(graph.Nodes);
            var i = 0;
            foreach (var item in graph.Edges)
            {
                // Edges are renumbered to consecutive node indices, e.g. three edges become 0–1,
                // 1–2 and 2–3, so the node list must already be in chain order.
                var edge = new Edge<BuildingEdgeData>(i, i + 1, 1);
                edge.Data = item.Data;
                edges.Add(edge);
                i++;
            }

            return new SegmentRegion(new BuildingGraph<BuildingDivisionNode, BuildingEdgeData>(nodes, edges), outline, offsetInside);
        }
    }
}
