/*
 * Removes a node from a directed graph while keeping the paths through it. Every predecessor is
 * wired straight to every successor. Edge indices are then shifted to match the shorter node list,
 * and adjacency is rebuilt. The graph passed in is changed in place and also returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerMathematics.GraphTheory;

namespace CallaNex.Buildings.Kernel.Extensions
{
    public static class GraphExtention
    {
        public static Graph<TNode, TEdgeData> RemoveNode<TNode, TEdgeData>(this Graph<TNode, TEdgeData> graph, TNode node)
        {
            // Predecessors and successors are read first, while the node and its edges still
            // exist.
            var inNodes = graph.GetInNodes(node);
            var outNodes = graph.GetNeighbours(node);

            var removedEdges = new HashSet<Edge<TEdgeData>>();
            var joiningEdges = new HashSet<Edge<TEdgeData>>();

            foreach (var inNode in inNodes)
            {
                removedEdges.Add(graph.GetEdgeBetweenNodes(inNode, node));
            }
            foreach (var outNode in outNodes)
            {
                removedEdges.Add(graph.GetEdgeBetweenNodes(node, outNode));
            }

            // Bridging edges get a fixed weight of 1.0 and carry the data of the incoming edge, so
            // the outgoing edge's data is dropped. Their indices are taken before the node is
            // removed, so they are shifted later along with every other edge. Example: removing
            // index 2 with edges 0→2 and 2→3 adds 0→3, which then becomes 0→2.
            foreach (var inNode in inNodes)
            {
                foreach (var outNode in outNodes)
                {
                    var edgeData = graph.GetEdgeBetweenNodes(inNode, node).Data;

                    joiningEdges.Add(new Edge<TEdgeData>(graph.Nodes.IndexOf(inNode), graph.Nodes.IndexOf(outNode), 1.0, edgeData));
                }
            }

            int removedNodeIndex = graph.Nodes.IndexOf(node);
            graph.Nodes.Remove(node);

            foreach (Edge<TEdgeData> edgeToRemove in removedEdges)
            {
                graph.Edges.Remove(edgeToRemove);
            }

            foreach (Edge<TEdgeData> edgeToAdd in joiningEdges)
            {
                graph.Edges.Add(edgeToAdd);
            }

            // Each edge is copied with every index above the removed one reduced by one; indices
            // below it stay unchanged.
            var updatedEdges = new List<Edge<TEdgeData>>();

            foreach (Edge<TEdgeData> edge in graph.Edges.ToList())
            {
                Edge<TEdgeData> edgeUpdated = new Edge<TEdgeData>(edge.StartIndex, edge.EndIndex, edge.Weight, edge.Data);

                if (edgeUpdated.StartIndex >= removedNodeIndex)
                {
                    edgeUpdated = new Edge<TEdgeData>(edge.StartIndex - 1, edge.EndIndex, edge.Weight, edge.Data);
                }
                if (edgeUpdated.EndIndex >= removedNodeIndex)
                {
                    edgeUpdated = new Edge<TEdgeData>(edge.StartIndex, edge.EndIndex - 1, edge.Weight, edge.Data);
                }

                if (edgeUpdated.StartIndex >= removedNodeIndex && edgeUpdated.EndIndex >= removedNodeIndex)
                {
                    edgeUpdated = new Edge<TEdgeData>(edge.StartIndex - 1, edge.EndIndex - 1, edge.Weight, edge.Data);
                }

                updatedEdges.Add(edgeUpdated);
            }

            // The whole edge list is replaced by the reindexed copies. ToList takes a snapshot so
            // the collection isn't changed while it is enumerated.
            foreach (Edge<TEdgeData> edge in graph.Edges.ToList())
            {
                graph.Edges.Remove(edge);
            }
            foreach (Edge<TEdgeData> edge in updatedEdges)
            {
                graph.Edges.Add(edge);
            }

            // Adjacency is rebuilt last, once nodes and edges agree again.
            graph.UpdateAdjacency();

            return graph;
        }
    }
}
