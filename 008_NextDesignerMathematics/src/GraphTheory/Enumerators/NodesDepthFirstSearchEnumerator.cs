/*
 * Yields a graph's nodes in depth-first order using an explicit stack, following the outgoing
 * edges returned by GetEdgesToNeighbours. The first MoveNext seeds the stack with the start node.
 * Each later step pops one node into Current and pushes the ends of its edges that are not yet
 * visited, marking them on push so no node is pushed twice. Neighbours are pushed in edge order,
 * so the last one listed is popped first. Example: edges 0→1, 0→2 and 1→3 yield 0, 2, 1, 3. When
 * the stack empties, keepSearchingForDisconnected decides between restarting at the lowest
 * unvisited node and stopping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerMathematics.GraphTheory.Enumerators
{
    public class NodesDepthFirstSearchEnumerator<TNode, TEdgeData> : IEnumerator<TNode>
    {
        private int _currentIndex = -1;
        private readonly Graph<TNode, TEdgeData> _graph;
        private readonly Stack<int> _stack;
        private readonly HashSet<int> _visited;
        private readonly bool _keepSearchingForDisconnected;

        public TNode Current => _graph.Nodes[_currentIndex];
        object IEnumerator.Current => Current;

        public NodesDepthFirstSearchEnumerator(Graph<TNode, TEdgeData> graph, bool keepSearchingForDisconnected)
        {
            this._graph = graph;
            this._stack = new Stack<int>();
            this._visited = new HashSet<int>();
            this._keepSearchingForDisconnected = keepSearchingForDisconnected;
        }

        public bool MoveNext(int startNodeIndex)
        {
            if (startNodeIndex < 0 || startNodeIndex >= _graph.Nodes.Count)
            {
                throw new Exception("Node index out of range");
            }

            // Seeding depends only on the visited set being empty, so the start index takes effect
            // on the first call alone. Later calls with the same index continue the walk.
            if (!_visited.Any())
            {
                _visited.Add(startNodeIndex);
                _stack.Push(startNodeIndex);
                _currentIndex = startNodeIndex;
            }

            if (_stack.Count == 0)
            {
                if (_keepSearchingForDisconnected)
                {
                    // Collects the unvisited nodes as indices found by IndexOf, in list order; the
                    // first of these becomes the new root.
                    var notVisitedList = _graph.Nodes.Where(node => !_visited.Contains(_graph.Nodes.IndexOf(node))).Select(index => _graph.Nodes.IndexOf(index)).ToList();

                    if (notVisitedList.Any())
                    {
                        _stack.Push(notVisitedList.First());
                        UpdateStack();
                        return true;
                    }
                }
                return false;
            }
            UpdateStack();
            return true;
        }

        public bool MoveNext()
        {
            if (!_visited.Any() && _graph.Nodes.Count > 0)
            {
                _visited.Add(0);
                _stack.Push(0);
                _currentIndex = 0;
            }

            if (_stack.Count == 0)
            {
                if (_keepSearchingForDisconnected)
                {
                    var notVisitedList = _graph.Nodes.Where(node => !_visited.Contains(_graph.Nodes.IndexOf(node))).Select(index => _graph.Nodes.IndexOf(index)).ToList();

                    if (notVisitedList.Any())
                    {
                        _stack.Push(notVisitedList.First());
                        UpdateStack();
                        return true;
                    }
                }
                return false;
            }
            UpdateStack();
            return true;
        }

        /// <summary>
        /// Takes one step. The pop is what sets _currentIndex, so each MoveNext that returns true
        /// calls this exactly once.
        /// </summary>
        private void UpdateStack()
        {
            if (_stack.Any())
            {
                _currentIndex = _stack.Pop();
                _visited.Add(_currentIndex);

                var nodeList = _graph.GetEdgesToNeighbours(_graph.Nodes[_currentIndex]);

                foreach (Edge<TEdgeData> edge in nodeList)
                {
                    int nodeIndex = edge.EndIndex;
                    if (!_visited.Contains(nodeIndex))
                    {
                        _stack.Push(nodeIndex);
                        _visited.Add(nodeIndex);
                    }
                }
            }
        }

        public void Reset()
        {
            _stack.Clear();
            // Node 0 is put on the stack and marked visited together, so the next MoveNext
            // skips seeding and node 0 is pushed only once.
            _visited.Clear();
            if (_graph.Nodes.Count > 0)
            {
                _stack.Push(0);
                _visited.Add(0);
            }
            // Sets _currentIndex to 0, not -1, so after Reset Current reads node 0 when the graph
            // has nodes.
            _currentIndex = 0;
        }

        public void Dispose() { }
    }
}
