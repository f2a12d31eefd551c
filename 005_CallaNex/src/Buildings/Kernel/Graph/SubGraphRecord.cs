/*
 * Bundles an edge with its two end nodes as one record of a connected subgraph; ToString gives
 * only a fixed label.
 */
using NextDesignerMathematics.GraphTheory;
using CallaNex.Buildings.Kernel.Graph;
using System.Linq;
using System.Text;

namespace CallaNex.Buildings.Kernel.Graph
{
    public class SubGraphRecord<TNode, TEdgeData>
    {
        public Edge<TEdgeData> edge;
        public TNode startNode;
        public TNode endNode;
        public SubGraphRecord(Edge<TEdgeData> edge, TNode startNode, TNode endNode)
        {
            this.edge = edge;
            this.startNode = startNode;
            this.endNode = endNode;
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Connected Subgraph");
            sb.Append(" | ");
            return sb.ToString();
        }
        public bool IsCompleteSubGraph()
        {
            // Complete only when all three parts are non-null; for a non-nullable value-type TNode
            // the node checks always pass.
            if (edge != null && startNode != null && endNode != null) return true;
            return false;
        }
    }
}
