/*
 * Holds a directed graph as a node list plus an edge list whose edges point at nodes by StartIndex
 * and EndIndex. It also keeps Adjacency, a map from each start index to its outgoing edges, built
 * from Edges. Outdegree, neighbour and edge lookups read Adjacency, while in-degree scans Edges,
 * so code that changes Edges directly must call UpdateAdjacency before these agree. Traversal
 * methods wrap the enumerators, and IsDisconnected, IsCyclic and
 * CutToStraightChainsWithoutEdgeDataAndWeights build on the depth-first one. The graph can be
 * written as JSON through Newtonsoft.Json and as a Mermaid flowchart.
 */
using System.Collections;
using System.Collections.Generic;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Enums;
using NextDesignerMathematics.GraphTheory.Enumerators;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;

namespace NextDesignerMathematics.GraphTheory
{
    public class Graph<TNode, TEdgeData> : IJsonConvertable, IMarkdownReport
    {
        private List<TNode> _nodes;
        public List<TNode> Nodes 
        { 
            get => _nodes;
            private set
            {
                // Rejects any null entry when the list is assigned; a null list itself makes Any
                // throw.
                if (value.Any(a => a == null))
                {
                    throw new ArgumentException("Cannot have null Node in a Graph");
                }
                _nodes = value;
            }
        }
        public List<Edge<TEdgeData>> Edges { get; }

        public SortedDictionary<int, List<Edge<TEdgeData>>> Adjacency { get; private set; }

        public Graph(List<TNode> nodes, List<Edge<TEdgeData>> edges)
        {
            // Both lists are kept by reference, so later changes the caller makes to them reach
            // this graph. Adjacency, however, reflects the edges only as they stand at this call.
            Nodes = nodes;
            Edges = edges;
            Adjacency = CreateAdjacency(edges);
        }

        public Graph()
        {
            Nodes = new List<TNode>();
            Edges = new List<Edge<TEdgeData>>();
            Adjacency = CreateAdjacency(Edges);
        }

        public IEnumerable<TNode> GetNodesBreadthFirstSearchOrder(bool keepSearchingForDisconnected = true)
        {
            var enumerator = new NodesBreadthFirstSearchEnumerator<TNode, TEdgeData>(this, keepSearchingForDisconnected);
            while (enumerator.MoveNext())
            {
                yield return enumerator.Current;
            }
        }

        /// <summary>
        /// Like the other traversal methods this runs lazily: the start index is checked, and may
        /// throw, only when enumeration begins, not when this method is called.
        /// </summary>
        public IEnumerable<TNode> GetNodesBreadthFirstSearchOrder(int startNodeIndex, bool keepSearchingForDisconnected = true)
        {
            var enumerator = new NodesBreadthFirstSearchEnumerator<TNode, TEdgeData>(this, keepSearchingForDisconnected);
            while (enumerator.MoveNext(startNodeIndex))
            {
                yield return enumerator.Current;
            }
        }

        public IEnumerable<TNode> GetNodesDepthFirstSearchOrder(bool keepSearchingForDisconnected = true)
        {
            var enumerator = new NodesDepthFirstSearchEnumerator<TNode, TEdgeData>(this, keepSearchingForDisconnected);
            while (enumerator.MoveNext())
            {
                yield return enumerator.Current;
            }
        }

        public IEnumerable<TNode> GetNodesDepthFirstSearchOrder(int startNodeIndex, bool keepSearchingForDisconnected = true)
        {
            var enumerator = new NodesDepthFirstSearchEnumerator<TNode, TEdgeData>(this, keepSearchingForDisconnected);
            while (enumerator.MoveNext(startNodeIndex))
            {
                yield return enumerator.Current;
            }
        }

        public IEnumerable<Edge<TEdgeData>> GetEdgesBreadthFirstSearchOrder()
        {
            var enumerator = new EdgesBreadthFirstSearchEnumerator<TNode, TEdgeData>(this);
            while (enumerator.MoveNext())
            {
                yield return enumerator.Current;
            }
        }

        /// <summary>
        /// Needed after any direct change to Edges; AddNodeOnEdge and AddNodesOnEdge already call
        /// it.
        /// </summary>
        public void UpdateAdjacency()
        {
            Adjacency = CreateAdjacency(Edges);
        }

        public override string ToString()
        {
            return $"Graph -> Nodes: {Nodes.Count}, Edges: {Edges.Count}";
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Graph<TNode, TEdgeData> FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<Graph<TNode, TEdgeData>>(jsonString);
        }

        /// <summary>
        /// True only when both lists are empty; a graph with edges but no nodes counts as not
        /// empty.
        /// </summary>
        public bool IsEmpty()
        {
            if (Nodes.Count > 0)
            {
                return false;
            }
            if (Edges.Count > 0)
            {
                return false;
            }
            return true;
        }

        public bool IsDisconnected(int startNodeIndex)
        {
            if (IsEmpty())
            {
                throw new ArgumentException("Cannot check if Graph is disconnected when the Graph is empty");
            }

            // Counts the nodes reachable from the start along edge direction, with no restart, and
            // any shortfall means disconnected. Example: nodes 0 and 1 with edge 1→0 are
            // disconnected from 0 (one of two nodes reached) but not from 1.
            return GetNodesDepthFirstSearchOrder(startNodeIndex, false).Count() != Nodes.Count;
        }
        
        public bool IsCyclic()
        {
            // Every node must be reachable from node 0 before cycles are looked for.
            if (IsDisconnected(0))
            {
                throw new ArgumentException("Cannot find cycles for disconnected Graphs");
            }

            var visited = new HashSet<int>();

            var enumerator = new NodesDepthFirstSearchEnumerator<TNode, TEdgeData>(this, false);
            
            //this algo is not complete - it will work only for trees
            while (enumerator.MoveNext(0))
            {
                TNode node = enumerator.Current;
                // Returns true as soon as the current node has an out-neighbour that was yielded
                // earlier in this walk. Example: with edges 0→1 and 1→0, the walk yields 0 and
                // then 1, whose neighbour 0 is already in visited.
                List<int> nodes = GetNeighbourIndices(GetNodeIndex(node));

                foreach (int nextNode in nodes)
                {
                    if (visited.Contains(nextNode))
                    {
                        return true;
                    }
                }
                visited.Add(GetNodeIndex(node));
            }
            return false;
        }

        public List<Graph<TNode, TEdgeData>> CutToStraightChainsWithoutEdgeDataAndWeights()
        {
            if (IsDisconnected(0))
            {
                throw new ArgumentException("Cannot do the CutToStraightChainsWithoutEdgeDataAndWeights operation for disconnected Graph");
            }
            if (IsCyclic())
            {
                throw new ArgumentException("Cannot do the CutToStraightChainsWithoutEdgeDataAndWeights operation for cyclic Graph");
            }

            // Keys have the form branch_chain. Branch is the index of the branching node a chain
            // starts from, and chain is its position among that node's outgoing edges. Node 0 gets
            // one list per outgoing edge up front.
            var dict = new Dictionary<string, List<TNode>>();

            for (int i = 0; i < GetNodeOutdegree(0); i++)
            {
                dict[$"0_{i}"] = new List<TNode>();
            }

            var enumerator = new NodesDepthFirstSearchEnumerator<TNode, TEdgeData>(this, false);
            
            int branchNumber = 0;
            int chainNumber = 0;

            // The graph was checked as reachable from node 0, so this walk from node 0 yields
            // every node, each once.
            while (enumerator.MoveNext())
            {
                TNode node = enumerator.Current;
                int nodeIndex = GetNodeIndex(node);
                int outdegree = GetNodeOutdegree(nodeIndex);

                // A leaf closes the current chain. The chain number then moves on to the branch
                // node's next outgoing edge, unless this was its last one.
                if (outdegree == 0)
                {
                    dict[$"{branchNumber}_{chainNumber}"].Add(node);
                    if (chainNumber + 1 != GetNodeOutdegree(branchNumber))
                    {
                        chainNumber++;
                    }
                }
                else if (outdegree == 1)
                {
                    dict[$"{branchNumber}_{chainNumber}"].Add(node);
                }
                else
                {
                    // A branching node ends the chain it is on. It then opens one list per
                    // outgoing edge, each starting with this node, replacing any list with the
                    // same key. Example: for edges 0→1 and 0→2 the walk 0, 2, 1 leaves 0_0 = [n0,
                    // n2] and 0_1 = [n0, n1].
                    dict[$"{branchNumber}_{chainNumber}"].Add(node);
                    chainNumber = 0;
                    branchNumber = nodeIndex;

                    for (int i = 0; i < GetNodeOutdegree(nodeIndex); i++)
                    {
                        dict[$"{branchNumber}_{i}"] = new List<TNode>() { node };
                    }
                }
            }

            var graphList = new List<Graph<TNode, TEdgeData>>();
            foreach (KeyValuePair<string, List<TNode>> nodeList in dict)
            {
                // Lists with fewer than two nodes are dropped. Each longer list becomes a new path
                // graph with edges i→i+1 made by the two-argument Edge constructor, so the source
                // edges' weights and data are not carried over.
                if (nodeList.Value.Count > 1)
                {
                    var edges = new List<Edge<TEdgeData>>();
                    for (int i = 0; i < nodeList.Value.Count -1; i++)
                    {
                        edges.Add(new Edge<TEdgeData>(i, i + 1));
                    }
                    var graph = new Graph<TNode, TEdgeData>(nodeList.Value, edges);
                    graphList.Add(graph);
                }
            }

            return graphList;
        }

        /// <summary>
        /// Both methods compare the node lists and the edge lists position by position, so the same
        /// graph with its edges listed in another order compares unequal. Any other method value
        /// throws.
        /// </summary>
        public bool Compare(Graph<TNode, TEdgeData> another, GraphComparisonMethod graphComparisonMethod)
        {
            if (graphComparisonMethod == GraphComparisonMethod.NodesByEqualEdgesByNumericalToleranceWithoutData)
            {
                if (Nodes.Count != another.Nodes.Count)
                {
                    return false;
                }
                for (int i = 0; i < another.Nodes.Count; i++)
                {
                    if (!another.Nodes[i].Equals(Nodes[i]))
                    {
                        return false;
                    }
                }

                if (Edges.Count != another.Edges.Count)
                {
                    return false;
                }
                for (int i = 0; i < another.Edges.Count; i++)
                {
                    // Which edge fields are checked, and with what tolerance, is left to
                    // NumericalToleranceEqualsWithoutData.
                    if (!another.Edges[i].NumericalToleranceEqualsWithoutData(Edges[i]))
                    {
                        return false;
                    }
                }

                return true;
            }
            else if (graphComparisonMethod == GraphComparisonMethod.NodesByEqualEdgesIntegersCheckOnly)
            {
                if (Nodes.Count != another.Nodes.Count)
                {
                    return false;
                }
                for (int i = 0; i < another.Nodes.Count; i++)
                {
                    if (!another.Nodes[i].Equals(Nodes[i]))
                    {
                        return false;
                    }
                }

                if (Edges.Count != another.Edges.Count)
                {
                    return false;
                }
                for (int i = 0; i < another.Edges.Count; i++)
                {
                    // Only the endpoints are compared here; weights and data are ignored.
                    if (another.Edges[i].StartIndex != Edges[i].StartIndex)
                    {
                        return false;
                    }
                    if (another.Edges[i].EndIndex != Edges[i].EndIndex)
                    {
                        return false;
                    }
                }

                return true;
            }
            throw new ArgumentException("Not recognized GraphComparisonMethod");
        }
        
        public string ToMarkdownReport()
        {
            StringBuilder sb = new StringBuilder();

            // The output is a fenced Mermaid block holding a top-down flowchart, with one
            // statement per edge.
            sb.AppendFormat("```mermaid");
            sb.AppendFormat(Environment.NewLine);

            sb.AppendFormat("graph TD");
            sb.AppendFormat(Environment.NewLine);

            foreach (var edge in Edges)
            {
                if (edge.Weight.NumericalToleranceEquals(0))
                {
                    // Spaces in node labels become underscores so each label stays a single
                    // Mermaid node id. Example: nodes Pump A and Tank joined by a zero-weight edge
                    // give Pump_A --> Tank;.
                    sb.Append(Nodes[edge.StartIndex].ToString().Replace(" ", "_") + " --> " + Nodes[edge.EndIndex].ToString().Replace(" ", "_"));
                }
                else
                {
                    // A non-zero weight is written as a label on the arrow, in the form that
                    // ToStringReport returns.
                    sb.Append(Nodes[edge.StartIndex].ToString().Replace(" ", "_") + " -- " + edge.Weight.ToStringReport() + " --> " + Nodes[edge.EndIndex].ToString().Replace(" ", "_"));
                }

                sb.AppendFormat(";");
                sb.AppendFormat(Environment.NewLine);
            }

            sb.AppendFormat("```");

            return sb.ToString();
        }

        public int GetNodeIndex(TNode node)
        {
            return Nodes.IndexOf(node);
        }

        public int GetNodeOutdegree(int nodeIndex)
        {
            CheckIfNodeIndexIsOutOfRange(nodeIndex);

            // A node with no outgoing edges has no key in Adjacency, so it counts 0.
            if (Adjacency.TryGetValue(nodeIndex, out List<Edge<TEdgeData>> list))
            {
                return list.Count;
            }
            return 0;
        }
        public int GetNodeIndegree(int nodeIndex)
        {
            CheckIfNodeIndexIsOutOfRange(nodeIndex);

            // Counted from Edges with one entry per incoming edge, so each parallel edge counts.
            return GetInNodesIndices(nodeIndex).Count;
        }
        public int GetNodeDegree(int nodeIndex)
        {
            CheckIfNodeIndexIsOutOfRange(nodeIndex);

            // A self-loop counts as both in and out. Example: a single edge 1→1 gives node 1 a
            // degree of 2.
            return GetNodeIndegree(nodeIndex) + GetNodeOutdegree(nodeIndex);
        }
        public int GetDegree()
        {
            // The result is the largest node degree, or 0 for a graph with no nodes.
            int maxDegree = 0;

            for (int i = 0; i < Nodes.Count; i++)
            {
                int nodeDegree = GetNodeDegree(i);
                if (nodeDegree > maxDegree)
                {
                    maxDegree = nodeDegree;
                }
            }

            return maxDegree;
        }
        public List<int> GetInNodesIndices(int nodeIndex)
        {
            CheckIfNodeIndexIsOutOfRange(nodeIndex);

            var inNodesIndices = new List<int>();

            foreach (var edge in Edges)
            {
                if (edge.EndIndex == nodeIndex)
                {
                    inNodesIndices.Add(edge.StartIndex);
                }
            }

            return inNodesIndices;
        }
        public List<TNode> GetInNodes(TNode node)
        {
            if (!IsInGraph(node))
            {
                throw new Exception("Node not in graph");
            }

            // The node is located by IndexOf, so among equal nodes the first one is used.
            var indices = GetInNodesIndices(Nodes.IndexOf(node));

            if (indices.Count == 1 && indices.First() == -1)
            {
                return new List<TNode>();
            }

            return indices.Select(idx => Nodes[idx]).ToList();
        }


        public List<TNode> GetInNodes(int nodeIndex)
        {
            CheckIfNodeIndexIsOutOfRange(nodeIndex);

            // Returns one node per incoming edge, so a node with two edges into this one appears
            // twice.
            return GetInNodesIndices(nodeIndex).Select(index => Nodes[index]).ToList();
        }

        public List<int> GetNeighbourIndices(int nodeIndex)
        {
            CheckIfNodeIndexIsOutOfRange(nodeIndex);

            if (Adjacency.TryGetValue(nodeIndex, out List<Edge<TEdgeData>> list))
            {
                // End indices come in Edges order, which sets the order in which the enumerators
                // visit neighbours.
                return list.Select(x => x.EndIndex).ToList();
            }
            
            return new List<int>();
        }

        public List<TNode> GetNeighbours(int nodeIndex)
        {
            CheckIfNodeIndexIsOutOfRange(nodeIndex);

            var nodes = new List<TNode>();

            if (Adjacency.TryGetValue(nodeIndex, out List<Edge<TEdgeData>> list))
            {
                foreach (Edge<TEdgeData> edge in list)
                {
                    nodes.Add(Nodes[edge.EndIndex]);
                }
            }
            return nodes;
        }
        public List<TNode> GetNeighbours(TNode node)
        {
            if (!IsInGraph(node))
            {
                throw new Exception("Node not in graph");
            }

            var indices = GetNeighbourIndices(Nodes.IndexOf(node));

            if (indices.Count == 1 && indices.First() == -1)
            {
                return null;
            }

            return indices.Select(idx => Nodes[idx]).ToList();
        }

        public int GetEdgeIndex(Edge<TEdgeData> edge)
        {
            return Edges.IndexOf(edge);
        }
        public List<Edge<TEdgeData>> GetEdgesToNeighbours(TNode node)
        {
            if (!IsInGraph(node))
            {
                throw new Exception("Node not in graph");
            }

            // Gives one edge per neighbour through GetEdgeBetweenNodes; the depth-first enumerator
            // pushes from this list.
            var nodeList = GetNeighbours(node);
            var list = new List<Edge<TEdgeData>>();

            foreach (TNode nodeInList in nodeList)
            {
                list.Add(GetEdgeBetweenNodes(node, nodeInList));
            }

            return list;
        }

        public Graph<TNode, TEdgeData> GetReversed()
        {
            // The node list is copied into a new list but the node objects are shared; the new
            // graph builds its own Adjacency.
            List<Edge<TEdgeData>> reversedEdges = Edges.Select(x => x.GetReversed()).ToList();
            return new Graph<TNode, TEdgeData>(Nodes.ToList(), reversedEdges);
        }

        public static SortedDictionary<int, List<Edge<TEdgeData>>> CreateAdjacency(List<Edge<TEdgeData>> edges)
        {
            // SortedDictionary keeps start indices in ascending order. Each list holds its edges
            // in Edges order and refers to the same Edge objects.
            var adjacency = new SortedDictionary<int, List<Edge<TEdgeData>>>();

            foreach (var edge in edges)
            {
                if (adjacency.TryGetValue(edge.StartIndex, out List<Edge<TEdgeData>> list))
                {
                    list.Add(edge);
                }
                else
                {
                    adjacency[edge.StartIndex] = new List<Edge<TEdgeData>>() { edge };
                }
            }

            return adjacency;
        }

        public virtual bool IsInGraph(TNode node)
        {
            return Nodes.Contains(node);
        }

        public void AddNodeOnEdge(TNode node, Edge<TEdgeData> edge, double firstWeight, double secondWeight)
        {
            if (IsInGraph(node))
            {
                throw new ArgumentException("Node is already in the Graph");
            }
            // The node is new, so IndexOf finds it at the end, at index Nodes.Count - 1.
            Nodes.Add(node);

            var nodeIndex = Nodes.IndexOf(node);

            var firstEdgeToAdd = new Edge<TEdgeData>(edge.StartIndex, nodeIndex, firstWeight, edge.Data);
            var secondEdgeToAdd = new Edge<TEdgeData>(nodeIndex, edge.EndIndex, secondWeight, edge.Data);

            // The split edge is replaced in place by the first half, and the second half is
            // appended; both keep the original data. Example: nodes A and B with edge 0→1 and new
            // node C give Edges[0] = 0→2 and an appended 2→1.
            Edges[Edges.IndexOf(edge)] = firstEdgeToAdd;
            Edges.Add(secondEdgeToAdd);

            // Edges have changed, so Adjacency is rebuilt for later lookups.
            UpdateAdjacency();
        }

        public void AddNodesOnEdge(List<TNode> nodes, Edge<TEdgeData> edge, double newWeightForNewEdges, bool skipExistingNodes = false)
        {
            foreach (TNode node in nodes)
            {
                if (skipExistingNodes && IsInGraph(node))
                {
                    continue;
                }
                if (!skipExistingNodes && IsInGraph(node))
                {
                    throw new ArgumentException("Node is already in the Graph");
                }
                
                Nodes.Add(node);

                var nodeIndex = Nodes.IndexOf(node);

                var firstEdgeToAdd = new Edge<TEdgeData>(edge.StartIndex, nodeIndex, newWeightForNewEdges);
                var secondEdgeToAdd = new Edge<TEdgeData>(nodeIndex, edge.EndIndex, newWeightForNewEdges);

                Edges[Edges.IndexOf(edge)] = firstEdgeToAdd;
                // The next node splits the second half just added, so the nodes end up along the
                // path in list order. Example: X and Y placed on 0→1 (new indices 2 and 3) give
                // 0→2, 2→3 and 3→1. These edges get the new weight and are built without the split
                // edge's data.
                edge = secondEdgeToAdd;
                Edges.Add(secondEdgeToAdd);

                UpdateAdjacency();
            }
        }

        public Edge<TEdgeData> GetEdgeBetweenNodes(TNode firstNode, TNode secondNode)
        {
            // When the first node has no outgoing edges, the default pair has a null Value.
            // SingleOrDefault then throws ArgumentNullException, which is turned into the
            // ArgumentException below.
            var adjacency = Adjacency.SingleOrDefault(pair => pair.Key == Nodes.IndexOf(firstNode));

            Edge<TEdgeData> edge;
            try
            {
                // More than one edge to the second node makes SingleOrDefault throw
                // InvalidOperationException, which is not caught here.
                edge = adjacency.Value.SingleOrDefault(candidate => candidate.EndIndex == Nodes.IndexOf(secondNode));
            }
            catch (ArgumentNullException)
            {
                throw new ArgumentException("Could not find Edge between these Nodes");
            }

            if (edge == null)
            {
                throw new ArgumentException("Could not find Edge between these Nodes");
            }

            return edge;
        }

        private void CheckIfNodeIndexIsOutOfRange(int nodeIndex)
        {
            // Valid indices run from 0 to Nodes.Count - 1, so an empty graph accepts none.
            if (nodeIndex > Nodes.Count - 1 || nodeIndex < 0)
            {
                throw new IndexOutOfRangeException("Node for Graph is out of the range");
            }
        }
    }
}
