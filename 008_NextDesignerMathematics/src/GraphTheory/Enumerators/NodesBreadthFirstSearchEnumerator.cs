/*
 * Yields a graph's nodes in breadth-first order, following only outgoing edges as listed by
 * GetNeighbourIndices. Each MoveNext dequeues one node, makes it Current and queues its unvisited
 * out-neighbours. Nodes are marked visited when queued, so a node reachable by several paths is
 * yielded only once. With keepSearchingForDisconnected set, an empty queue restarts the search at
 * the lowest unvisited index; otherwise enumeration stops there. Example: edges 0→1 and 0→2 plus
 * an isolated node 3 yield 0, 1, 2, and then 3 only when the flag is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace NextDesignerMathematics.GraphTheory.Enumerators
{
    public class NodesBreadthFirstSearchEnumerator<TNode, TEdgeData> : IEnumerator<TNode>
    {
        private int _currentIndex = -1;
        private readonly Graph<TNode, TEdgeData> _graph;
        private readonly HashSet<int> _visited;
        private readonly Queue<int> _queue;
        private readonly bool _keepSearchingForDisconnected;

        public TNode Current => _graph.Nodes[_currentIndex];
        object IEnumerator.Current => Current;

        public NodesBreadthFirstSearchEnumerator(Graph<TNode, TEdgeData> graph, bool keepSearchingForDisconnected)
        {
            this._graph = graph;
            this._visited = new HashSet<int>();
            this._queue = new Queue<int>();
            this._keepSearchingForDisconnected = keepSearchingForDisconnected;
        }

        /// <summary>
        /// The start is queued only on the first call; afterwards it is already visited. Repeated
        /// calls with the same index therefore just continue the walk, which is how Graph drives
        /// this overload.
        /// </summary>
        public bool MoveNext(int startNodeIndex)
        {
            if (startNodeIndex < 0 || startNodeIndex >= _graph.Nodes.Count)
            {
                throw new Exception("Node index out of range");
            }

            UpdateQueue(startNodeIndex);

            while(_queue.Count > 0)
            {
                _currentIndex = _queue.Dequeue();

                var neigbourIndices = _graph.GetNeighbourIndices(_currentIndex);
                foreach (int nodeIndex in neigbourIndices)
                {
                    UpdateQueue(nodeIndex);
                }
                // The loop body runs at most once per call, so each call yields a single node.
                return true;
            }

            if(_keepSearchingForDisconnected)
            {
                for (int i = 0; i < _graph.Nodes.Count; i++)
                {
                    if (!_visited.Contains(i))
                    {
                        UpdateQueue(i);
                        // The node has just been queued and marked, so the recursive call's own
                        // queuing is a no-op and it dequeues this node at once.
                        return MoveNext(i);
                    }
                }
            }

            return false;
        }

        public bool MoveNext()
        {
            // Always starts from node 0. An empty graph has no node 0, so nothing is queued.
            if (_graph.Nodes.Count > 0)
            {
                UpdateQueue(0);
            }

            while (_queue.Count > 0)
            {
                _currentIndex = _queue.Dequeue();

                var neigbourIndices = _graph.GetNeighbourIndices(_currentIndex);
                foreach (int nodeIndex in neigbourIndices)
                {
                    UpdateQueue(nodeIndex);
                }
                return true;
            }

            if (_keepSearchingForDisconnected)
            {
                for (int i = 0; i < _graph.Nodes.Count; i++)
                {
                    if (!_visited.Contains(i))
                    {
                        UpdateQueue(i);
                        return MoveNext(i);
                    }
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
