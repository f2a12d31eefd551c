/*
 * Builds a directed graph from hierarchy elements and walks such a graph to collect an element's
 * descendants or ancestors, or to move an element together with its descendants. ToGraph adds an
 * edge from a parent's list index to the child's index for each element that has a non-empty
 * ParentGuid. The traversal helpers instead take a graph from IHierarchyGraph.ToHierarchyGraph and
 * run a breadth-first search from the element's node. Ancestors come from the same search on the
 * reversed graph.
 */
namespace NextDesignerElements 
{
    using System.Collections.Generic;
    using System.Linq;
    using NextDesignerMathematics.GraphTheory;
    using System;
    using NextDesignerElements.Interfaces;
    using NextDesignerGeometry.Geometry;

    public static class HierarchyTools
    {
        /// <summary>
        /// Node indices are list positions, so each edge is valid only because the graph is built
        /// from a same-order copy of the list. Example: [A, B] with B.ParentGuid equal to A.Guid
        /// gives one edge from 0 to 1. If guids repeat, FindIndex picks the first match.
        /// </summary>
        public static Graph<IHierarchyElement, object> ToGraph(this List<IHierarchyElement> hierarchyElements)
        {
            List<Edge<object>> edges = new List<Edge<object>>(); 
            for (int i = 0; i < hierarchyElements.Count; i++)
            {
                IHierarchyElement currentElement = hierarchyElements[i];
                // Guid.Empty marks a root, so such an element gets no incoming edge.
                if (currentElement.ParentGuid != Guid.Empty)
                {
                    int parentIndex = hierarchyElements.FindIndex(x => x.Guid == currentElement.ParentGuid);
                    // A parent guid that matches no element in the list throws instead of leaving
                    // the child detached.
                    if (parentIndex == -1)
                    {
                        throw new ArgumentException($"Couldn't find an element for given parent guid: {currentElement.ParentGuid}. That happened to element with guid: {currentElement.Guid}.");
                    }

                    edges.Add(new Edge<object>(parentIndex, i, 0));
                }
            }

            return new Graph<IHierarchyElement, object>(hierarchyElements.ToList(), edges);
        }

        public static List<IHierarchyElement> GetAllChildren(this IHierarchyElement parent, IHierarchyGraph hierarchyGraph)
        {
            Graph<IHierarchyElement, object> graph = hierarchyGraph.ToHierarchyGraph();
            int parentNodeIndex = graph.GetNodeIndex(parent);
            // The search starts at the parent's node, and Skip(1) drops that node, leaving
            // descendants in breadth-first order.
            return graph.GetNodesBreadthFirstSearchOrder(parentNodeIndex, false).Skip(1).ToList();
        }

         public static List<T> GetAllChildren<T>(this IHierarchyElement parent, IHierarchyGraph hierarchyGraph)
        {
            // OfType only filters the result. Elements not of type T are still traversed, so their
            // descendants of type T are kept.
            return parent.GetAllChildren(hierarchyGraph).OfType<T>().ToList();
        }

        public static List<IHierarchyElement> GetAllParents(this IHierarchyElement child, IHierarchyGraph hierarchyGraph)
        {
            Graph<IHierarchyElement, object> reversedGraph = hierarchyGraph.ToHierarchyGraph().GetReversed();
            int childNodeIndex = reversedGraph.GetNodeIndex(child);
            // Reversed edges point from child to parent, so the same search climbs toward the
            // roots. Skip(1) drops the child itself.
            return reversedGraph.GetNodesBreadthFirstSearchOrder(childNodeIndex, false).Skip(1).ToList();
        }
         public static List<T> GetAllParents<T>(this IHierarchyElement child, IHierarchyGraph hierarchyGraph)
        {
            return child.GetAllParents(hierarchyGraph).OfType<T>().ToList();
        }

        public static void MoveWithChildren(this IHierarchyElement parent, IHierarchyGraph hierarchyGraph, Vector translationVector)
        {
            // The parent moves first, then each descendant from the breadth-first list moves once
            // by the same vector.
            parent.Move(translationVector);
            foreach (var element in parent.GetAllChildren(hierarchyGraph))
            {
                element.Move(translationVector);
            }
        }
    }
}
