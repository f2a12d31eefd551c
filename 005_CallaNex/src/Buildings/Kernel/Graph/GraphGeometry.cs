/*
 * Builds a graph whose nodes carry points and whose edges are weighted by segment length, mainly
 * from a polyline, and turns it back into geometry. One FromPolyline overload first cuts the
 * polyline wherever it overlaps other polylines, so the overlap ends become nodes. It then passes
 * the result to the plain overload. Edges refer to nodes by index into Nodes, which GetEdgeLine
 * and the split helpers use to read endpoint positions. ToElementScene renders every node and edge
 * for display.
 */
using NextDesignerElements;
using CallaNex.Extensions;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.GraphTheory;
using NextDesignerMathematics.Interfaces;
using System;
using System.Linq;
using System.Collections.Generic;
using Color = System.Drawing.Color;
using Intersection = NextDesignerGeometry.Geometry.Intersection;

namespace CallaNex.Buildings.Kernel.Graph
{
    /// <summary>
    ///  Graph with point nodes.
    /// </summary>
    public class GraphGeometry<TNode, TEdgeData> : Graph<TNode, TEdgeData> where TNode : GeometryNode
    {
        public GraphGeometry(List<TNode> nodes, List<Edge<TEdgeData>> edges) : base(nodes, edges) { }
        public static GraphGeometry<GeometryNode, TEdgeData> FromPolyline(Polyline polyline)
        {
            List<GeometryNode> nodes = new List<GeometryNode>();
            List<Edge<TEdgeData>> edges = new List<Edge<TEdgeData>>();
            var points = polyline.Points;

            foreach (var point in polyline.Points)
            {
                nodes.Add(new GeometryNode(point));
            }
            // For a closed polyline the last point is not kept as a node. Edge indices still come
            // from the full point list, where IndexOf gives the first position of a matching
            // point.
            if (polyline.IsClosed())
            {
                nodes.RemoveAt(nodes.Count - 1);
            }
            foreach (Line segment in polyline.GetSegments())
            {
                Edge<TEdgeData> edge = new Edge<TEdgeData>(points.IndexOf(segment.StartPoint), points.IndexOf(segment.EndPoint), segment.GetLength());
                // Edge data starts at its default; only the length weight is filled in.
                edge.Data = default(TEdgeData);
                edges.Add(edge);
            }
            return new GraphGeometry<GeometryNode, TEdgeData>(nodes, edges);
        }
        public static GraphGeometry<GeometryNode, TEdgeData> FromPolyline(Polyline polyline, List<Polyline> polylines)
        {
            foreach (Polyline polylineTarget in polylines)
            {
                Intersection.TryIntersect.PolylinePolyline(polylineTarget, polyline, out List<Intersection.CurveIntersectionRecord> intersectionRecordsAB);
                // Only overlapping records are used. Each gives a start and an end parameter, and
                // both are collected for cutting polyline.
                List<Intersection.CurveIntersectionRecord> intersectionRecordsABO = intersectionRecordsAB.Where(record => record.IsOverlap).ToList();
                List<double> parametersB = intersectionRecordsABO.Select(x => x.ParameterB).ToList();
                parametersB.AddRange(intersectionRecordsABO.Select(x => x.ParameterB2).ToList());
                // Parameters within 0.001 of the first such value in the list share a group and
                // are replaced by its average, then sorted. For example, 0.5, 0.5004 and 1.2
                // become 0.5002 and 1.2.
                parametersB = parametersB.GroupBy(p => parametersB.Where(p2 => Math.Abs(p - p2) < 0.001).First()).Select(group => { return group.Average(); }).
                    OrderBy(p => p).
                    ToList();

                // Shatter and rejoin must yield exactly one polyline. Any exception, including one
                // from Single on zero or several results, is swallowed, and polyline stays as it
                // was for this target.
                try
                {
                    polyline = Polyline.JoinPolylines(polyline.Shatter(parametersB)).ToList().Single();
                }
                catch
                {

                }
            }

            return FromPolyline(polyline);
        }
        public Polyline ToPolyline()
        {
            return new Polyline(GetNodesBreadthFirstSearchOrder(true).Select(node => node.Point).ToList());
        }
        /// <summary>
        /// Splits the edge at the node; each half is weighted by its length and keeps the edge data.
        /// </summary>
        public void AddNodeOnEdge(TNode node, Edge<TEdgeData> edge)
        {
            // The two weights are the distance from the edge start to the node and from the node
            // to the edge end.
            AddNodeOnEdge(node, edge, Nodes[edge.StartIndex].Point.GetDistanceTo(node.Point), node.Point.GetDistanceTo(Nodes[edge.EndIndex].Point));
        }
        /// <summary>
        /// Splits the edge at each node in turn, so the nodes must be ordered from the edge start;
        /// each next node goes on the second half of the previous split.
        /// </summary>
        public void AddNodesOnEdge(List<TNode> nodes, Edge<TEdgeData> edge)
        {
            foreach (TNode node in nodes)
            {
                AddNodeOnEdge(node, edge);
                // Relies on the split appending the second half as the last edge in Edges.
                edge = Edges.Last();
            }
        }
        public int GetEdgeIndex(Edge<TEdgeData> edge)
        {
            return Edges.IndexOf(edge);
        }
        public Line GetEdgeLine(Edge<TEdgeData> edge)
        {
            return GetEdgeLine(GetEdgeIndex(edge));
        }
        public Line GetEdgeLine(int edgeIndex)
        {
            // GetEdgeIndex returns -1 for an edge that is not in Edges.
            if (edgeIndex == -1) throw new Exception("wrong edge index");
            Edge<TEdgeData> edge = Edges[edgeIndex];
            var nodeStart = Nodes[edge.StartIndex];
            var nodeEnd = Nodes[edge.EndIndex];
            return new Line(nodeStart.Point, nodeEnd.Point);
        }
        public ElementScene ToElementScene()
        {
            List<Element> elements = new List<Element>();

            foreach (TNode node in Nodes)
            {
                elements.Add(new Element(node.Point.ToRenderMesh(), GetNodeColor(node)));
            }
            foreach (var edge in Edges)
            {
                elements.Add(new Element(GetEdgeLine(Edges.IndexOf(edge)).ToRenderMesh(), GetEdgeColor(edge)));
            }
            return new ElementScene(elements);

        }

        /// <summary>
        /// Every node and edge is drawn in black at alpha 100 of 255.
        /// </summary>
        public static Color GetEdgeColor(Edge<TEdgeData> edge)
        {
            return Color.FromArgb(100, Color.Black);
        }
        public static Color GetNodeColor(TNode node)
        {
            return Color.FromArgb(100, Color.Black);
        }
    }
}
