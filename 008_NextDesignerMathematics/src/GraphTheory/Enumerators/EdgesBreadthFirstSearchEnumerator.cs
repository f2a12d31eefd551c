/*
 * Walks a graph's edges breadth-first and yields each edge as Current by its index in Edges. An
 * edge index is queued and marked visited in the same step, so it enters the queue at most once.
 * Dequeuing an edge queues every unvisited edge that leaves that edge's end node. When the queue
 * runs dry, the walk restarts from the lowest unvisited edge index, so edges that cannot be
 * reached still come out. Example: edges e0 = 0→1, e1 = 1→2 and e2 = 3→4 yield e0, then e1
 * (reached from node 1), then e2 by the restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace NextDesignerMathematics.GraphTheory.Enumerators
{
    public class EdgesBreadthFirstSearchEnumerator<TNode, TEdgeData> : IEnumerator<Edge<TEdgeData>>
    {
        private int _currentIndex = -1;
        private readonly Graph<TNode, TEdgeData> _graph;
        private readonly HashSet<int> _visited;
        private readonly Queue<int> _queue;

        public Edge<TEdgeData> Current => _graph.Edges[_currentIndex];
        object IEnumerator.Current => Current;

        public EdgesBreadthFirstSearchEnumerator(Graph<TNode, TEdgeData> graph)
        {
            this._graph = graph;
            this._visited = new HashSet<int>();
            this._queue = new Queue<int>();
        }

        /// <summary>
        /// The given index is used as an edge index: it is queued only if not yet visited, and then
        /// one step is taken. The parameterless MoveNext uses this to start each new group of
        /// edges.
        /// </summary>
        public bool MoveNext(int startNodeIndex)
        {
            if (startNodeIndex < 0 || startNodeIndex > _graph.Edges.Count)
            {
                throw new Exception("Edge index out of range");
            }

            UpdateQueue(startNodeIndex);

            while (_queue.Count > 0)
            {
                _currentIndex = _queue.Dequeue();

                var endNodeIndex = _graph.Edges[_currentIndex].EndIndex;
                var node = _graph.Nodes[endNodeIndex];
                var toNodes = _graph.GetNeighbourIndices(endNodeIndex);

                foreach (int nodeToIndex in toNodes)
                {
                    var nodeTo = _graph.Nodes[nodeToIndex];
                    var edge = _graph.GetEdgeBetweenNodes(node, nodeTo);

                    UpdateQueue(_graph.Edges.IndexOf(edge));
                }
                // Returning inside the loop means each call takes one step and yields exactly one
                // edge.
                return true;
            }
            return false;
        }

        public bool MoveNext()
        {
            while (_queue.Count > 0)
            {
                _currentIndex = _queue.Dequeue();

                var endNodeIndex = _graph.Edges[_currentIndex].EndIndex;
                var node = _graph.Nodes[endNodeIndex];
                var toNodes = _graph.GetNeighbourIndices(endNodeIndex);

                foreach (int nodeToIndex in toNodes)
                {
                    var nodeTo = _graph.Nodes[nodeToIndex];
                    var edge = _graph.GetEdgeBetweenNodes(node, nodeTo);

                    UpdateQueue(_graph.Edges.IndexOf(edge));
                }
                return true;
            }

            // Only reached with an empty queue. Visited marks stay until Reset, so this finds
            // edges that no earlier step queued, and returns false once every index has been
            // visited.
            for (int i = 0; i < _graph.Edges.Count; i++)
            {
                if (!_visited.Contains(i))
                {
                    UpdateQueue(i);
                    return MoveNext(i);
                }
            }
            return false;
        }

        private void UpdateQueue(int index)
        {
            if (!_visited.Contains(index))
            {
                _queue.Enqueue(index);
                _visited.Add(index);
            }
        }

        public void Reset()
        {
            _visited.Clear();
            _queue.Clear();
            _currentIndex = -1;
        }

        public void Dispose() { }
    }
}
