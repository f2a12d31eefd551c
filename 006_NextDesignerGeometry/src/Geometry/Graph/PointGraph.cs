/*
 * Holds a graph whose nodes are points and whose edges refer to nodes by StartIndex and EndIndex,
 * and turns it into other forms: a line segment per edge, an element scene for display, and a
 * graph of wrapped points. Edge geometry always comes from looking up both indices in Nodes, so
 * every edge must point at existing nodes. Tolerance comparison checks the nodes, then the edge
 * count, then each edge pair in list order, and ignores edge data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.GraphTheory;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Wrappers;

namespace NextDesignerGeometry.Geometry.Graph
{
    public class PointGraph<TEdgeData> : Graph<Point, TEdgeData>, IElementSceneConvertable
    {
        public PointGraph(List<Point> nodes, List<Edge<TEdgeData>> edges) : base(nodes, edges) { }

        public bool ToleranceEqualsWithoutEdgeData(PointGraph<TEdgeData> another)
        {
            if (!Point.ToleranceEquals(Nodes, another.Nodes))
            {
                return false;
            }

            // Edges are compared position by position, so two graphs holding the same edges in a
            // different order are not equal; the count check keeps the loop below from indexing
            // past the other list.
            if (Edges.Count != another.Edges.Count)
            {
                return false;
            }

            for (int i = 0; i < Edges.Count; i++)
            {
                if (!Edges[i].NumericalToleranceEqualsWithoutData(another.Edges[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <exception cref="ArgumentException"></exception>
        public Line GetEdgeLine(int edgeIndex)
        {
            // The explicit range check gives callers an ArgumentException with a message instead
            // of a list index exception; the GetEdgeLine overload that takes an edge also ends up
            // here.
            if (edgeIndex < 0 || edgeIndex >= Edges.Count)
            {
                throw new ArgumentException("Index of an Edge should be >= 0 and < Edges.Count");
            }

            Edge<TEdgeData> edge = Edges[edgeIndex];

            return new Line(Nodes[edge.StartIndex], Nodes[edge.EndIndex]);
        }

        public Line GetEdgeLine(Edge<TEdgeData> edge)
        {
            return GetEdgeLine(GetEdgeIndex(edge));
        }

        public ElementScene ToElementScene()
        {
            List<Element> geometryList = new List<Element>();

            for (int i = 0; i < Nodes.Count; i++)
            {
                Point node = Nodes[i];
                // Each node element carries its list index under "Id", so a displayed node can be
                // matched to the StartIndex and EndIndex values of the edges.
                geometryList.Add(new Element(node, ColorSettings.NodeColor, new Dictionary<string, string> { { "Id", i.ToString() } }, "Node"));
            }

            foreach (var edge in Edges)
            {
                geometryList.Add(new Element(GetEdgeLine(Edges.IndexOf(edge)), ColorSettings.EdgeColor, "Edge"));
            }

            return new ElementScene(geometryList);
        }

        /// <summary>
        /// Converts each Point into a PointWrapper and each Edge into an Edge with the same edge data.
        /// </summary>
        /// <returns>Returns the boiled down PointWrapperGraph as an intermediate result</returns>
        public PointWrapperGraph<TEdgeData> ToPointWrapperGraph()
        {
            List<PointWrapper> pointWrappersAsNodes = new List<PointWrapper>();
            foreach (Point point in Nodes)
            {
                pointWrappersAsNodes.Add(new PointWrapper(point));
            }

            return new PointWrapperGraph<TEdgeData>(pointWrappersAsNodes, Edges);
        }
    }
}
