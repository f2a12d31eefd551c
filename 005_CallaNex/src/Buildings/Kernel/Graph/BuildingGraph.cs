/*
 * Turns a building axis polyline into a graph of division nodes and building edges, walks that
 * graph breadth-first from node 0, and cuts the walk into pieces. FromPolyline classifies each
 * simplified point as an EndSun, Pass or Corner node and chains edges i to i+1, adding a closing
 * edge when the polyline is closed. The BFS enumerators yield each edge together with its start
 * and end nodes, as tuples or records. The segment, subgraph and Explode methods consume those
 * walks and start a new piece at nodes of the chosen kinds, while corner nodes stay inside the
 * running piece. ToPolyline and ToElementScene turn the graph back into geometry for output and
 * display.
 */
using CallaNex.Buildings.Kernel.Enums;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Buildings.Kernel.Settings;
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Goals;
using CallaNex.Config;
using CallaNex.Config.Settings;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.GraphTheory;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Point = NextDesignerGeometry.Geometry.Point;

namespace CallaNex.Buildings.Kernel.Graph
{
    /// <summary>
    /// Edges refer to nodes only through StartIndex and EndIndex positions in Nodes, so reordering
    /// or removing nodes changes what every edge points at.
    /// </summary>
    public class BuildingGraph<TNode, TEdgeData> : GraphGeometry<TNode, TEdgeData>
        where TNode : BuildingDivisionNode
        where TEdgeData : BuildingEdgeData
    {
        /// <summary>
        /// Only FromPolyline sets this in the shown code, to FromPolyline; graphs built through the
        /// constructor keep the enum's default value.
        /// </summary>
        public BuildingGraphStatusEnum Status;

        public Guid Guid { get; set; }

        public List<int> actionsList;
        /// <summary>
        /// Several methods below replace their working lists with new instances right after
        /// building a graph, instead of clearing them, so the lists handed in here are not changed
        /// afterwards by those callers.
        /// </summary>
        public BuildingGraph(List<TNode> nodes, List<Edge<TEdgeData>> edges) : base(nodes, edges)
        {
            Guid = default;
            IsChanged = true;
        }

        public bool IsChanged;

        /// <summary>
        /// Matches by point location within tolerance, not by object identity or division type, so
        /// a separate node object at the same place counts as present; the check is a linear scan
        /// of Nodes.
        /// </summary>
        public override bool IsInGraph(TNode node)
        {
            foreach (var n in Nodes)
            {
                if (n.Point.ToleranceEquals(node.Point))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses List equality rather than the point tolerance of IsInGraph, and returns -1 when the
        /// node is not in Nodes.
        /// </summary>
        public int GetNodeIndex(TNode node)
        {
            return Nodes.IndexOf(node);
        }

        /// <summary>
        /// Returns -1 for an edge that is not in Edges; GetEdgeLine(int) rejects that value by
        /// throwing.
        /// </summary>
        public int GetEdgeIndex(Edge<TEdgeData> edge)
        {
            return Edges.IndexOf(edge);
        }

        /// <summary>
        /// An edge that is not part of this graph resolves to index -1, which makes the int
        /// overload throw.
        /// </summary>
        public Line GetEdgeLine(Edge<TEdgeData> edge)
        {
            return GetEdgeLine(GetEdgeIndex(edge));
        }

        /// <summary>
        /// The tuple is ordered (start node, end node) according to the edge's direction.
        /// </summary>
        public (TNode, TNode) GetEdgeNodes(Edge<TEdgeData> edge)
        {
            return (Nodes[edge.StartIndex], Nodes[edge.EndIndex]);
        }

         public List<TNode> GetEdgeNodesList(Edge<TEdgeData> edge)
        {
            return new List<TNode> { Nodes[edge.StartIndex], Nodes[edge.EndIndex] };
        }

        /// <summary>
        /// The -1 check only catches a lookup that failed; any other out-of-range index throws from
        /// the list indexer.
        /// </summary>
        public Line GetEdgeLine(int edgeIndex)
        {
            if (edgeIndex == -1)
            {
                throw new Exception($"wrong edge index");
            }
            var edge = Edges[edgeIndex];
            var first = Nodes[edge.StartIndex];
            var last = Nodes[edge.EndIndex];
            // The line runs from the start node to the end node, so its direction follows the
            // edge.
            return new Line(first.Point, last.Point);
        }

        /// <summary>
        /// Rebuilds the edges as a plain chain that follows the order of the node list. Each new
        /// edge i runs from node i to node i+1. The guard requires at least Count-1 edges, so 5
        /// nodes need at least 4 edges, and those give edges 0-1, 1-2, 2-3, 3-4.
        /// </summary>
        public static BuildingGraph<TNode, TEdgeData> CreateGraphBasedOnNodesOrder(BuildingGraph<TNode, TEdgeData> graph)
        {
            List<TNode> nodes = graph.Nodes;
            List<Edge<TEdgeData>> edges = graph.Edges;
            if (nodes.Count() - edges.Count > 1)
            {
                throw new Exception($"Can't reset graph.");
            }
            List<Edge<TEdgeData>> edgesResult = new List<Edge<TEdgeData>>();

            foreach (var node in nodes)
            {
                // IndexOf returns the first position holding this node, so the position matches
                // the loop only while nodes are distinct.
                var index = nodes.IndexOf(node);
                Edge<TEdgeData> edge = null;

                // The old edges form a loop when the first edge starts where the last edge ends.
                if (index == nodes.Count - 1 && edges.First().StartIndex == edges.Last().EndIndex)
                {
                    edge = new Edge<TEdgeData>(index, 0, 1);
                }
                else if (index <= edges.Count - 1)
                {
                    edge = new Edge<TEdgeData>(index, index + 1, 1);
                    // Data is copied by position, so new edge i takes the data of old edge i; the
                    // old Edges list must already be in chain order for the data to land on the
                    // matching span.
                    edge.Data = edges[index].Data;
                    edgesResult.Add(edge);
                }
            }
            return new BuildingGraph<TNode, TEdgeData>(nodes, edgesResult);
        }

        /// <summary>
        /// Splits the breadth-first record walk into segments that SolveSemgentFromEdgeRecords
        /// opens and closes at End or EndSun nodes. Segments are yielded lazily as each one closes,
        /// and records after the last closing node produce no segment.
        /// </summary>
        public IEnumerable<BuildingGraph<TNode, TEdgeData>> GetSegmentEnumerator()
        {
            List<Edge<TEdgeData>> edges = new List<Edge<TEdgeData>>();
            List<TNode> nodes = new List<TNode>();
            List<BuildingGraphSubGraphRecord<TNode, TEdgeData>> indexesPairsFull =
                GetEnumeratorRecordBSF().ToList();
            // These are passed by ref to the solver, which stores the Nodes index of the first
            // opening end node and of the latest closing end node.
            int firstEndIndex = -1, lastEndIndex = -1;

            // A walk whose first record starts where its last record ends is a closed loop, and it
            // has to be rotated before splitting.
            if (indexesPairsFull.First().edge.StartIndex == indexesPairsFull.Last().edge.EndIndex)
            {
                // The rotated walk is built in three parts. The first part walks from the node
                // where the first IsEnd record ends, with its final record dropped. The second
                // walks from the start node of the last IsEnd record up to that node. The third
                // walks from node 0 up to it.
                int first = indexesPairsFull.Where(record => record.IsEnd()).First().edge.EndIndex;
                int last = indexesPairsFull.Where(record => record.IsEnd()).Last().edge.StartIndex;
                indexesPairsFull = GetEnumeratorRecordBSF(first).ToList();
                indexesPairsFull.RemoveAt(indexesPairsFull.Count - 1);
                indexesPairsFull.AddRange(GetEnumeratorRecordBSF(last, first).ToList());
                indexesPairsFull.AddRange(GetEnumeratorRecordBSF(0, first).ToList());
            }

            foreach (var edgeRecord in indexesPairsFull)
            {
                BuildingGraph<TNode, TEdgeData> result = SolveSemgentFromEdgeRecords(edgeRecord, ref nodes, ref edges, ref firstEndIndex, ref lastEndIndex);

                if (result != null)
                {
                    yield return result;
                }
            }
        }


        /// <summary>
        /// Accumulates one step of a segment in the caller's ref lists. An IsEnd record starting at
        /// an End or EndSun node puts that node first. Every record appends its edge and its end
        /// node. An IsEnd record ending at an End or EndSun node turns the lists into a graph,
        /// hands back fresh lists and returns the graph; otherwise it returns null. The edges keep
        /// their original indices into this graph's Nodes, not into the segment's node list.
        /// </summary>
        public BuildingGraph<TNode, TEdgeData> SolveSemgentFromEdgeRecords(BuildingGraphSubGraphRecord<TNode, TEdgeData> edgeRecord, ref List<TNode> nodes, ref List<Edge<TEdgeData>> edges, ref int firstEndIndex, ref int lastEndIndex)
        {
            if (edgeRecord.IsEnd())
            {

                if ( edgeRecord.startNode.Division == DivisionType.End || edgeRecord.startNode.Division == DivisionType.EndSun)
                {
                    // Only the first opening end node is recorded; later segments leave
                    // firstEndIndex unchanged.
                    if (firstEndIndex == -1)
                    {
                        firstEndIndex = Nodes.IndexOf(edgeRecord.startNode);
                    }

                  

                    nodes.Add(edgeRecord.startNode);
                }
            }

            edges.Add(edgeRecord.edge);
            nodes.Add(edgeRecord.endNode);

            if (edgeRecord.IsEnd())
            {
                if( edgeRecord.endNode.Division == DivisionType.End || edgeRecord.endNode.Division == DivisionType.EndSun)
                {
                    BuildingGraph<TNode, TEdgeData> result = new BuildingGraph<TNode, TEdgeData>(nodes, edges);
                    // The old lists now belong to the returned graph, so new ones are assigned
                    // rather than clearing them.
                    lastEndIndex = Nodes.IndexOf(edgeRecord.endNode);
                    edges = new List<Edge<TEdgeData>>();
                    nodes = new List<TNode>();
                    return result;
                }
            }
            return null;
        }
        /// <summary>
        /// Splits the BFS triple walk into pieces that end at the first non-corner node reached,
        /// keeping corner nodes inside a piece. With resetEdges, every edge is rebuilt with indices
        /// local to the piece, from the last node added to the one about to be added; for example a
        /// piece [A, B, C] gets edges (0,1) and (1,2). Data is copied from the walked edge. Without
        /// resetEdges, the walked edges are reused with their indices into this graph.
        /// </summary>
        public IEnumerable<BuildingGraph<TNode, TEdgeData>> GetSubGraphEnumerator(bool resetEdges = false)
        {
            var edges = new List<Edge<TEdgeData>>();
            var nodes = new List<TNode>();
            var bfsEnum = GetEnumeratorBFS();
            List<BuildingGraph<TNode, TEdgeData>> listofGraphs = new List<BuildingGraph<TNode, TEdgeData>>();
            foreach (var subgrafs in bfsEnum)
            {
                // Position in the walk is found by listing the BFS sequence again and matching the
                // tuple by value. A walk that starts on a corner, as a closed loop does, first
                // gets a piece made of the last triple's start node, node 0 and node 0's
                // neighbour, joined by the closing edge.
                if (bfsEnum.ToList().IndexOf(subgrafs) == 0 && subgrafs.Item2.Division == DivisionType.Corner)
                {
                    nodes.Add(bfsEnum.ToList().Last().Item2);
                    if (resetEdges)
                    {
                        Edge<TEdgeData> edge = new Edge<TEdgeData>(nodes.Count() - 1, nodes.Count(), 1); ;
                        edge.Data = subgrafs.Item1.Data;
                        edges.Add(edge);
                    }
                    else
                    {
                        edges.Add(bfsEnum.ToList().Last().Item1);
                    }
                    nodes.Add(subgrafs.Item2);
                    if (resetEdges)
                    {
                        Edge<TEdgeData> edge = new Edge<TEdgeData>(nodes.Count() - 1, nodes.Count(), 1); ;
                        edge.Data = subgrafs.Item1.Data;
                        edges.Add(edge);

                    }
                    else
                    {
                        edges.Add(subgrafs.Item1);
                    }
                    nodes.Add(subgrafs.Item3);
                    listofGraphs.Add(new BuildingGraph<TNode, TEdgeData>(nodes, edges));
                    yield return new BuildingGraph<TNode, TEdgeData>(nodes, edges);
                    edges = new List<Edge<TEdgeData>>();
                    nodes = new List<TNode>();
                }
                else if (!(bfsEnum.ToList().IndexOf(subgrafs) == bfsEnum.Count() - 1 && subgrafs.Item2.Division == DivisionType.Corner))
                {
                    // Only an empty piece takes the triple's start node; otherwise that node is
                    // already the piece's last node.
                    if (edges.Count == 0)
                    {
                        nodes.Add(subgrafs.Item2);
                    }
                    if (resetEdges)
                    {
                        Edge<TEdgeData> edge = new Edge<TEdgeData>(nodes.Count() - 1, nodes.Count(), 1); ;
                        edge.Data = subgrafs.Item1.Data;
                        edges.Add(edge);
                    }
                    else
                    {
                        edges.Add(subgrafs.Item1);
                    }
                    nodes.Add(subgrafs.Item3);
                    // A non-corner end node closes the piece. A piece still open when the walk
                    // ends is never yielded.
                    if (subgrafs.Item3.Division != DivisionType.Corner)
                    {
                        listofGraphs.Add(new BuildingGraph<TNode, TEdgeData>(nodes, edges));
                        yield return new BuildingGraph<TNode, TEdgeData>(nodes, edges);
                        edges = new List<Edge<TEdgeData>>();
                        nodes = new List<TNode>();
                    }
                }
            }
        }

        /// <summary>
        /// Breadth-first walk from node 0 that yields every outgoing edge as (edge, from, to),
        /// including edges into nodes already visited. The neighbour's index is read from
        /// edge.EndIndex, so edges are expected to point away from the current node. For a closed
        /// 4-node loop from FromPolyline it yields (0,1), (1,2), (2,3) and (3,0), and then stops
        /// because node 0 is already marked.
        /// </summary>
        public IEnumerable<(Edge<TEdgeData>, TNode, TNode)> GetEnumeratorBFS()
        {
            HashSet<int> visitedNodes = new HashSet<int>();
            Queue<int> toVisit = new Queue<int>();
            toVisit.Enqueue(0);
            visitedNodes.Add(0);

            while (toVisit.Count > 0)
            {
                int currentNodeIndex = toVisit.Dequeue();
                TNode currentNode = Nodes[currentNodeIndex];
                var neighbours = GetNeighbours(currentNode);

                foreach (var neighbour in neighbours)
                {
                    Edge<TEdgeData> edge = GetEdgeBetweenNodes(currentNode, neighbour);
                    if (!visitedNodes.Contains(edge.EndIndex))
                    {
                        visitedNodes.Add(edge.EndIndex);
                        toVisit.Enqueue(edge.EndIndex);
                    }

                    yield return (edge, currentNode, neighbour);
                }
            }
        }

        /// <summary>
        /// Same walk as GetEnumeratorBFS but yielding records. When GetNeighbours throws for a
        /// node, that node yields nothing and the walk carries on with the rest of the queue.
        /// </summary>
        public IEnumerable<BuildingGraphSubGraphRecord<TNode, TEdgeData>> GetEnumeratorRecordBSF()
        {
            HashSet<int> visitedNodes = new HashSet<int>();
            Queue<int> toVisit = new Queue<int>();
            toVisit.Enqueue(0);
            visitedNodes.Add(0);

            while (toVisit.Count > 0)
            {
                int currentNodeIndex = toVisit.Dequeue();
                TNode currentNode = Nodes[currentNodeIndex];
                List<TNode> neighbours = null;
                try
                {
                    neighbours = GetNeighbours(currentNode);
                }
                catch
                {
                    continue;
                }


                foreach (var neighbour in neighbours)
                {
                    Edge<TEdgeData> edge = GetEdgeBetweenNodes(currentNode, neighbour);
                    if (!visitedNodes.Contains(edge.EndIndex))
                    {
                        visitedNodes.Add(edge.EndIndex);
                        toVisit.Enqueue(edge.EndIndex);
                    }

                    yield return new BuildingGraphSubGraphRecord<TNode, TEdgeData>(edge, currentNode, neighbour );
                }
            }
        }

        /// <summary>
        /// Walks from statNodeIndex and stops once the queue is empty or holds only endNodeIndex,
        /// so the outgoing edges of the end node are never yielded. On a chain 0→1→2→3→4 started at
        /// 1 with end 3, it yields (1,2) and (2,3), and then the queue holds only 3.
        /// </summary>
        public IEnumerable<BuildingGraphSubGraphRecord<TNode, TEdgeData>> GetEnumeratorRecordBSF(int statNodeIndex, int endNodeIndex)
        {
            HashSet<int> visitedNodes = new HashSet<int>();
            Queue<int> toVisit = new Queue<int>();
            toVisit.Enqueue(statNodeIndex);
            visitedNodes.Add(0);

            while (toVisit.Count > 0 && toVisit.Any(x => !x.Equals(endNodeIndex)))
            {
                int currentNodeIndex = toVisit.Dequeue();
                TNode currentNode = Nodes[currentNodeIndex];
                var neighbours = GetNeighbours(currentNode);

                foreach (var neighbour in neighbours)
                {
                    Edge<TEdgeData> edge = GetEdgeBetweenNodes(currentNode, neighbour);
                    if (!visitedNodes.Contains(edge.EndIndex))
                    {
                        visitedNodes.Add(edge.EndIndex);
                        toVisit.Enqueue(edge.EndIndex);
                    }

                    yield return new BuildingGraphSubGraphRecord<TNode, TEdgeData>(edge, currentNode, neighbour);
                }
            }
        }

        /// <summary>
        /// The end index is Edges.Count-1; for a closed loop of 6 nodes and 6 edges that is node 5,
        /// the last node.
        /// </summary>
        public IEnumerable<BuildingGraphSubGraphRecord<TNode, TEdgeData>> GetEnumeratorRecordBSF(int statNodeIndex)
        {
            int endNodeIndex = Edges.Count() -1;
            return GetEnumeratorRecordBSF(statNodeIndex, endNodeIndex);
        }

        /// <summary>
        /// Walks backwards along incoming edges, queueing each edge's StartIndex. Each record is
        /// built as (edge, current, neighbour), so its node order is opposite to the edge's own
        /// direction.
        /// </summary>
        public IEnumerable<BuildingGraphSubGraphRecord<TNode, TEdgeData>> GetEnumeratorRecordBSFReversed(int statNodeIndex)
        {
            HashSet<int> visitedNodes = new HashSet<int>();
            Queue<int> toVisit = new Queue<int>();
            toVisit.Enqueue(statNodeIndex);
            visitedNodes.Add(0);

            while (toVisit.Count > 0)
            {
                int currentNodeIndex = toVisit.Dequeue();
                TNode currentNode = Nodes[currentNodeIndex];
                var neighbours = GetInNodes(currentNode);
               

                foreach (var neighbour in neighbours)
                {
                    Edge<TEdgeData> edge = GetEdgeBetweenNodes(neighbour, currentNode);
                    if (!visitedNodes.Contains(edge.StartIndex))
                    {
                        visitedNodes.Add(edge.StartIndex);
                        toVisit.Enqueue(edge.StartIndex);
                    }

                    yield return new BuildingGraphSubGraphRecord<TNode, TEdgeData>(edge, currentNode, neighbour);
                }
            }
        }

        /// <summary>
        /// Materialises the BFS records first so each one can be yielded together with the records
        /// before and after it in walk order; the first has a null last and the final one has a
        /// null next.
        /// </summary>
        public IEnumerable<(BuildingGraphSubGraphRecord<TNode, TEdgeData> current, BuildingGraphSubGraphRecord<TNode, TEdgeData> last, BuildingGraphSubGraphRecord<TNode, TEdgeData> next)> GetEdgeEnumeratorWithNeighbours()
        {
            List<BuildingGraphSubGraphRecord<TNode, TEdgeData>> subGraphRecords = GetEnumeratorBFS().Select(subgraf => new BuildingGraphSubGraphRecord<TNode, TEdgeData>(subgraf.Item1, subgraf.Item2, subgraf.Item3)).ToList();
            GetNodesBreadthFirstSearchOrder(true);
            for (int i = 0; i < subGraphRecords.Count; i++)
            {
                var current = subGraphRecords[i];
                var last = i > 0 ? subGraphRecords[i - 1] : null;
                var next = i < subGraphRecords.Count - 1 ? subGraphRecords[i + 1] : null;

                yield return (current, last, next);
            }
        }

        /// <summary>
        /// Builds records from the BFS edge order with its look-ahead context, using each edge's
        /// own start and end indices for the nodes.
        /// </summary>
        public IEnumerable<(BuildingGraphSubGraphRecord<TNode, TEdgeData> currentRecord, BuildingGraphSubGraphRecord<TNode, TEdgeData> lastEdge, BuildingGraphSubGraphRecord<TNode, TEdgeData> nextEdge)> GetEdgeEnumeratorWithNeighbours2()
        {
            List<BuildingGraphSubGraphRecord<TNode, TEdgeData>> subGraphRecords = GetEnumeratorBFS().
                Select(subgraf => new BuildingGraphSubGraphRecord<TNode, TEdgeData>(subgraf.Item1, subgraf.Item2, subgraf.Item3)).ToList();
            GetNodesBreadthFirstSearchOrder(true);
            var edges = GetEdgesBreadthFirstSearchOrder().WithContext();


            BuildingGraphSubGraphRecord<TNode, TEdgeData> currentRecord = null;
            BuildingGraphSubGraphRecord<TNode, TEdgeData> nextRecord = null;
            BuildingGraphSubGraphRecord<TNode, TEdgeData> lastRecord = null;
            foreach (var edge in edges)
            {
                // Only the first iteration creates a record here; afterwards the previous next
                // record becomes current, so one record instance appears as next, then current,
                // then last in consecutive tuples.
                if (currentRecord == null)
                {
                    currentRecord = new BuildingGraphSubGraphRecord<TNode, TEdgeData>(
                        edge.Current, Nodes[edge.Current.StartIndex], Nodes[edge.Current.EndIndex]);
                }
                if (edge.Next != null)
                {
                    nextRecord = new BuildingGraphSubGraphRecord<TNode, TEdgeData>(
                        edge.Next, Nodes[edge.Next.StartIndex], Nodes[edge.Next.EndIndex]);
                }
                else
                {
                    nextRecord = null;
                }

                yield return (currentRecord, lastRecord, nextRecord);
                lastRecord = currentRecord;
                currentRecord = nextRecord;

            }
        }
        /// <summary>
        /// Cuts the BFS node order into runs that start and end at non-corner nodes, keeping
        /// corners inside. A boundary node is shared by neighbouring runs. Order E0, C1, P2, C3, E4
        /// gives [E0, C1, P2] and [P2, C3, E4]. An empty order returns an empty list.
        /// </summary>
        public List<List<BuildingDivisionNode>> ExplodeToNodes()
        {
            List<TNode> nodes = GetNodesBreadthFirstSearchOrder(true).ToList();
            List<List<BuildingDivisionNode>> result = new List<List<BuildingDivisionNode>>();
            List<BuildingDivisionNode> tmpNodes = new List<BuildingDivisionNode>();
            for (int i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                if (i == nodes.Count - 1 && tmpNodes.Count >= 1)
                {
                    tmpNodes.Add((BuildingDivisionNode)node);
                    result.Add(tmpNodes);
                    return result;
                }
                else if (i == nodes.Count - 1 && tmpNodes.Count >= 0)
                {
                    result.Last().Add((BuildingDivisionNode)node);
                    return result;
                }
                else if (node.Division == DivisionType.Corner && i != 0)
                {
                    tmpNodes.Add((BuildingDivisionNode)node);
                    continue;
                }
                else if (tmpNodes.Count == 0)
                {
                    tmpNodes.Add((BuildingDivisionNode)node);
                }
                else
                {
                    // The closing node is also added as the first node of the next run, which
                    // makes consecutive runs touch.
                    tmpNodes.Add((BuildingDivisionNode)node);
                    result.Add(tmpNodes);
                    tmpNodes = new List<BuildingDivisionNode>();
                    tmpNodes.Add((BuildingDivisionNode)node);
                }
            }
            return result;
        }

        /// <summary>
        /// Same cut as ExplodeToNodes, but each run becomes a graph whose edges GetUpdatedEdge
        /// re-indexes into the run's node list. A single-node order yields one graph with no nodes
        /// and no edges.
        /// </summary>
        public List<BuildingGraph<BuildingDivisionNode, TEdgeData>> ExplodeToGraphs()
        {
            List<TNode> nodes = GetNodesBreadthFirstSearchOrder(true).ToList();
            List<BuildingGraph<BuildingDivisionNode, TEdgeData>> result = new List<BuildingGraph<BuildingDivisionNode, TEdgeData>>();
            List<BuildingDivisionNode> tmpNodes = new List<BuildingDivisionNode>();
            List<Edge<TEdgeData>> tmpEdges = new List<Edge<TEdgeData>>();
            
            for (int i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                if (i == nodes.Count - 1 && tmpNodes.Count >= 1)
                {
                    tmpNodes.Add((BuildingDivisionNode)node);
                    // nodes[i - 1] is the node before this one in BFS order, and it is already in
                    // tmpNodes because every run starts with the previous boundary node.
                    tmpEdges.Add(GetUpdatedEdge(tmpNodes, node, nodes[i - 1]));
                    result.Add(new BuildingGraph<BuildingDivisionNode, TEdgeData>(tmpNodes,tmpEdges));
                    return result;
                }
                else if (i == nodes.Count - 1 && tmpNodes.Count >= 0)
                {
                    result.Add(new BuildingGraph<BuildingDivisionNode, TEdgeData>(tmpNodes, tmpEdges));
                    return result;
                }
                else if (node.Division == DivisionType.Corner && i != 0)
                {
                    tmpNodes.Add((BuildingDivisionNode)node);
                    tmpEdges.Add(GetUpdatedEdge(tmpNodes, node, nodes[i-1]));
                    continue;
                }
                else if (tmpNodes.Count == 0)
                {
                    tmpNodes.Add((BuildingDivisionNode)node);
                }
                else
                {
                    tmpNodes.Add((BuildingDivisionNode)node);
                    tmpEdges.Add(GetUpdatedEdge(tmpNodes, node, nodes[i - 1]));
                    result.Add(new BuildingGraph<BuildingDivisionNode, TEdgeData>(tmpNodes, tmpEdges));
                    tmpNodes = new List<BuildingDivisionNode>();
                    tmpEdges = new List<Edge<TEdgeData>>();
                    tmpNodes.Add((BuildingDivisionNode)node);
                }
            }
            return result;
        }

        /// <summary>
        /// Looks up this graph's edge from previousNode to node and builds a copy whose indices are
        /// the two nodes' positions in the given list, keeping the edge data. Both nodes must
        /// already be in the list, or IndexOf gives -1. For the list [P2, C3], previousNode P2 and
        /// node C3 give edge (0,1).
        /// </summary>
        public Edge<TEdgeData> GetUpdatedEdge(List<BuildingDivisionNode> nodes, TNode node, TNode previousNode)
        {
            var orderedEdge = GetEdgeBetweenNodes(previousNode, node);
            var updatedEdge = new Edge<TEdgeData>(nodes.IndexOf((BuildingDivisionNode)previousNode), nodes.IndexOf((BuildingDivisionNode)node), 1);
            updatedEdge.Data = orderedEdge.Data;
            return updatedEdge;
        }
        /// <summary>
        /// Cuts the BFS node order into polylines at non-corner nodes. Fewer than two nodes throws,
        /// and exactly two nodes give one straight segment. A run holding a single point always
        /// takes the next point, whatever its kind, so E0, P1, P2, E3 gives one polyline: [E0, P1,
        /// P2] closes at P2, and E3 is then appended to it because only P2 is pending.
        /// </summary>
        public List<Polyline> Explode()
        {
            List<TNode> nodes = GetNodesBreadthFirstSearchOrder(true).ToList();
            List<Polyline> polylines = new List<Polyline>();
            List<Point> points = new List<Point>();
            if (nodes.Count < 2)
            {
                throw new ArgumentException("Invalid graph");
            }
            else if (nodes.Count == 2)
            {
                polylines.Add(new Polyline(new List<Point> { nodes.First().Point, nodes.Last().Point }));
                return polylines;

            }
            for (int i = 0; i <= nodes.Count - 1; i++)
            {
                var node = nodes[i];
                if (i == nodes.Count - 1 && points.Count > 1)
                {
                    points.Add(node.Point);
                    polylines.Add(new Polyline(new List<Point>(points)));
                    return polylines;
                }
                else if (i == nodes.Count - 1 && points.Count > 0)
                {
                    polylines.Last().Points.Add(node.Point);
                    return polylines;
                }
                else if (node.Division == DivisionType.Corner)
                {
                    points.Add(node.Point);
                    continue;
                }
                else if (points.Count == 0 || points.Count == 1)
                {
                    points.Add(node.Point);
                }
                else
                {
                    points.Add(node.Point);
                    // The points are copied before the list is cleared and reused for the next
                    // run.
                    polylines.Add(new Polyline(new List<Point>(points)));
                    points.Clear();
                    points.Add(node.Point);
                }
            }


            return polylines;
        }

        /// <summary>
        /// Builds an unclassified-edge graph from an axis polyline. It throws when the axis is
        /// shorter than two minimum flat widths plus the widest core.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, TEdgeData> FromPolyline(Polyline polyline, BuildingSettings buildingSettings)
        {
            if (polyline.GetLength() < BuildingGeneratorSettings.Instance.FlatMinWidth * 2 + CoreRequiements.GetMaxWidthByLevels())
            {
                throw new ArgumentException("Axis is too small to build Building - please make it longer");
            }
            // Simplification tolerance grows with length above 25: a length of 100 gives 0.01 +
            // 0.5 = 0.51, and a length of 20 keeps 0.01.
            double distance = polyline.GetLength() > 25 ? 0.01 + polyline.GetLength() * 0.005 : 0.01;
            polyline = polyline.GetSimplified(distance);
            List<BuildingDivisionNode> nodes = new List<BuildingDivisionNode>();
            List<Edge<TEdgeData>> edges = new List<Edge<TEdgeData>>();

            foreach (Point point in polyline.Points)
            {
                int count = polyline.Points.Count() - 1;
                var index = polyline.Points.IndexOf(point);
                if (index == 0 || index == polyline.Points.Count() - 1)
                {
                    // Ends of an open axis become EndSun nodes, and their end type depends on
                    // whether the adjacent first or last segment is north-oriented.
                    if (!polyline.IsClosed())
                    {
                        BuildingDivisionNode node = new BuildingDivisionNode(DivisionType.EndSun, point);
                        node.EndFlatWidth = (ParameterContinuousVariable)buildingSettings.BuildingEndSunFlatWidth;
                        // The first point uses segment 0, and the last point uses the segment
                        // ending at it, index-1.
                        int i = index == 0 ? 0 : index - 1;
                        if (Axis.IsNorthOriented(polyline.GetSegments()[i]))
                        {
                            node.EndType = BuildingDivisionNode.EndTypes.TwoRectangles;
                        }
                        else
                        {
                            node.EndType = BuildingDivisionNode.EndTypes.OneRectangle;
                        }
                        nodes.Add(node);
                    }
                    else
                    {
                        count--;
                        nodes.Add(new BuildingDivisionNode(DivisionType.Corner, point));
                    }
                }
                else if (polyline.Points.IndexOf(point) > 0 && polyline.Points.IndexOf(point) < count)
                {
                    var pointIndex = polyline.Points.IndexOf(point);
                    // Interior points turning counter-clockwise become Pass nodes; any other
                    // orientation result becomes a Corner.
                    if (Point.GetOrientationForXY(polyline.Points[pointIndex - 1], polyline.Points[pointIndex], polyline.Points[pointIndex + 1]) == Orientation.CounterClockwise)
                        nodes.Add(new BuildingDivisionNode(DivisionType.Pass, point));
                    else
                        nodes.Add(new BuildingDivisionNode(DivisionType.Corner, point));
                }
                else
                {
                    nodes.Add(new BuildingDivisionNode(DivisionType.Corner, point));
                }
            }
            // A closed polyline repeats its first point at the end, so the node made from it is
            // dropped. A closed square of 5 points gives 4 nodes with edges (0,1), (1,2), (2,3)
            // and the closing (3,0).
            if (polyline.IsClosed())
            {
                nodes.RemoveAt(nodes.Count - 1);
            }
            for (int i = 0; i < nodes.Count - 1; i++)
            {
                edges.Add(new Edge<TEdgeData>(i, i + 1, 1));
            }
            if (polyline.IsClosed())
            {
                edges.Add(new Edge<TEdgeData>(nodes.Count() - 1, 0, 0));
            }
            return new BuildingGraph<BuildingDivisionNode, TEdgeData>(nodes, edges)
            { Status = BuildingGraphStatusEnum.FromPolyline };
        }

        /// <summary>
        /// Takes the start node of every BFS triple plus the end node of the last one. For a closed
        /// loop the last triple ends at node 0, so the polyline repeats its first point; 4 loop
        /// nodes give 5 points. A graph with no edges makes Last() throw.
        /// </summary>
        public Polyline ToPolyline()
        {
            var bfsOrder = GetEnumeratorBFS().ToList();
            var points = bfsOrder.Select(x => x.Item2.Point).ToList();
            points.Add(bfsOrder.Last().Item3.Point);
            return new Polyline(points);
        }

        /// <summary>
        /// Adds one element per node in the node's colour, one per edge line in its segment-type
        /// colour, and a 4 by 4 translucent square in the world XY plane at the midpoint of every
        /// edge with vertical circulation.
        /// </summary>
        public ElementScene ToElementScene()
        {
            List<Element> elements = new List<Element>();
            foreach (var node in Nodes)
            {
                elements.Add(new Element(node.Point.ToRenderMesh(), node.GetColor()));
            }
            foreach (var edge in Edges)
            {
                elements.Add(new Element(GetEdgeLine(Edges.IndexOf(edge)).ToRenderMesh(), GetEdgeColor(edge)));

                if (edge.Data.HasVerticalCirculation)
                {
                    var mesh = Mesh.CreateRectangle(new Plane(GetEdgeLine(edge).GetMiddlePoint(), Plane.CreateWorldXY().XAxis, Plane.CreateWorldXY().YAxis), new Interval2D(new Interval1D(-2, 2), new Interval1D(-2, 2)));
                    elements.Add(new Element(mesh, Color.FromArgb(100, Color.DarkRed)));
                }
            }
            return new ElementScene(elements);
        }

        /// <summary>
        /// Every colour has alpha 100, and segment types not listed fall back to grey.
        /// </summary>
        public static Color GetEdgeColor(Edge<TEdgeData> edge)
        {
            switch (edge.Data.SegmentType)
            {
                case SegmentType.Segment:
                    return Color.FromArgb(100, Color.DeepPink);
                case SegmentType.Corridor:
                    return Color.FromArgb(100, Color.DarkViolet);
                case SegmentType.Corner:
                    return Color.FromArgb(100, Color.Brown);
                case SegmentType.Tower:
                    return Color.FromArgb(100, Color.Aquamarine);
                default:
                    return Color.FromArgb(100, Color.DimGray);
            }
        }
    }
}
