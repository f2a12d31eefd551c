using System.Collections.Generic;
using System.Linq;
using NextDesignerGeometry.Wrappers;
using NextDesignerMathematics.GraphTheory;

namespace NextDesignerGeometry.Geometry.Graph
{
    /// <summary>
    /// 'Intermediate' graph for extracting a <see cref="PointGraph{TEdgeData}"/>
    /// <para>Each node of the wrapper graph is a <see cref="PointWrapper"/> and not a <see cref="Point"/></para>
    /// <para>See <see cref="PointWrapper"/> for more details</para>
    /// </summary>
    public class PointWrapperGraph<TEdgeData> : Graph<PointWrapper, TEdgeData>
    {
        public PointWrapperGraph(List<PointWrapper> nodes, List<Edge<TEdgeData>> edges) : base(nodes, edges) { }

        /// <summary>
        /// The wrapped points are compared in node order. Edges are compared pairwise in list
        /// order, ignoring edge data.
        /// </summary>
        public bool ToleranceEqualsWithoutEdgeData(PointWrapperGraph<TEdgeData> another)
        {
            if (!Point.ToleranceEquals((Nodes.Select(x => x.Point).ToList()), (another.Nodes.Select(x => x.Point).ToList())))
            {
                return false;
            }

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

        /// <summary>
        /// Reverts the conversion of the nodes into PointWrappers.
        /// </summary>
        /// <returns>Returns the PointGraph with the wrapped points as nodes</returns>
        public PointGraph<TEdgeData> ToPointGraph()
        {
            List<Point> points = new List<Point>();
            foreach (PointWrapper pointWrapper in Nodes)
            {
                points.Add(pointWrapper.Point);
            }

            // The node order is preserved and the same Edges list is shared, so the edge indices
            // still refer to the right points.
            return new PointGraph<TEdgeData>(points, Edges);
        }
    }
}
