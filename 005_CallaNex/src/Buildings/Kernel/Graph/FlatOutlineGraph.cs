/*
 * Builds a graph of a flat's outline polyline, with geometry nodes at its points and edges that
 * carry wall data, and gives each edge fresh data marked as an inner wall. FlatWallData holds a
 * wall's type and whether it gets direct sun, with copying and text output.
 */
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Enums;
using NextDesignerMathematics.GraphTheory;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CallaNex.Buildings.Kernel.Graph
{
    public class FlatOutlineGraph<TNode, TEdgeData> : GraphGeometry<TNode, TEdgeData> where TNode : GeometryNode where TEdgeData : FlatWallData, new()
    {
        public FlatOutlineGraph(List<TNode> nodes, List<Edge<TEdgeData>> edges) : base(nodes, edges)
        {
        }

        public static FlatOutlineGraph<TNode, TEdgeData> BuildGraph(Flat flat)
        {
            var graphGeo = FromPolyline(flat.Outline);

            // Each edge gets its own new data object, so a later change to one wall's type or sun
            // flag does not reach other edges.
            foreach (var edge in graphGeo.GetEdgesBreadthFirstSearchOrder())
            {
                // FromPolyline leaves the edge data at its default, null.
                edge.Data = new TEdgeData();
                // Set explicitly since TEdgeData may be a derived type whose constructor picks
                // another wall type.
                edge.Data.WallType = WallType.Inner;
            }

            // FromPolyline builds nodes of the GeometryNode type itself.
            return new FlatOutlineGraph<TNode, TEdgeData>(graphGeo.Nodes.Cast<TNode>().ToList(), graphGeo.Edges);
        }
    }

    public class FlatWallData
    {
        public WallType WallType;

        public bool DirectSun;

        public FlatWallData()
        {
            WallType = WallType.Inner;
        }

        /// <summary>
        /// Only WallType is carried over; DirectSun in the copy starts at its default, false.
        /// </summary>
        public static FlatWallData Copy(FlatWallData data)
        {
            var copyData = new FlatWallData()
            {
                WallType = data.WallType
            };

            return copyData;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("FlatWallData");
            sb.Append(" | ");

            sb.Append(WallType.ToString());
            sb.Append(" | ");

            sb.Append(DirectSun.ToString());
            sb.Append(" | ");

            return sb.ToString();
        }
    }
}
