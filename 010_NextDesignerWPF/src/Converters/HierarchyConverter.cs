/*
 * Builds trees of ElementBasedItem display items from hierarchy elements, each item carrying a
 * Guid, a name read from the element's "Name" parameter and its runtime type name. The recursive
 * methods start at every node whose ParentGuid is empty and follow graph neighbours as children
 * down to the leaves. GetHierarchy instead walks a depth-first order and emits every
 * ParameterGroup as a top-level item with a single level of children, so a nested group appears
 * both under its parent and as its own entry.
 */
using NextDesignerElements;
using NextDesignerWPF.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Media3D;
using System.Windows;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerElements.Interfaces;
using NextDesignerMathematics.GraphTheory;
using NextDesignerElements.Parameters;

namespace NextDesignerWPF.Converters
{
    public static class HierarchyConverter
    {
        /// <summary>
        /// Converts the list with ToGraph, then builds one tree per root; an empty list yields an
        /// empty result.
        /// </summary>
        public static List<ElementBasedItem> GetHierarchyRecursive(List<IHierarchyElement> hierarchy)
        {
            List<ElementBasedItem> elements = new List<ElementBasedItem>();
            var graph = hierarchy.ToGraph();

            foreach (var root in graph.Nodes.Where(x => x.ParentGuid == Guid.Empty).ToList())
            {
                elements.Add(GetElementRecursive(root, graph));
            }

            return elements;
        }

        public static List<ElementBasedItem> GetHierarchyRecursive(Graph<IHierarchyElement, object> graph)
        {
            List<ElementBasedItem> elements = new List<ElementBasedItem>();

            foreach (var root in graph.Nodes.Where(x => x.ParentGuid == Guid.Empty).ToList())
            {
                elements.Add(GetElementRecursive(root, graph));
            }

            return elements;
        }

        /// <summary>
        /// Each graph neighbour is treated as a child and expanded in turn, so a node reachable
        /// from two parents is built twice, and no cycle may be reachable from the start node or
        /// the recursion never ends.
        /// </summary>
        public static ElementBasedItem GetElementRecursive(IHierarchyElement parent, Graph<IHierarchyElement, object> graph)
        {
            var childrens = graph.GetNeighbours(parent);

            var current = new ElementBasedItem(parent.Guid, GetName(parent), parent.GetType().Name);

            foreach (var child in childrens)
            {
                current.Childrens.Add(GetElementRecursive(child, graph));
            }

            return current;
        }

        /// <summary>
        /// Non-groups get an empty string; a group whose "Name" parameter is missing or not a
        /// ParameterString gets null, and more than one "Name" parameter makes SingleOrDefault
        /// throw.
        /// </summary>
        public static string GetName(IHierarchyElement node)
        {
            var group = node as ParameterGroup;

            if (group == null)
                return string.Empty;

            return (group.GetParameters()
                          .Where(x => x.PropertyName == "Name")
                          .SingleOrDefault() as ParameterString)?.Value;
        }

        public static List<ElementBasedItem> GetHierarchy(IHierarchyGraph hierarchy)
        {
            List<ElementBasedItem> elements = new List<ElementBasedItem>();

            var graph = hierarchy.ToHierarchyGraph();

            var roots = graph.Nodes.Where(x => x.ParentGuid == Guid.Empty).ToList();

            foreach (var node in graph.GetNodesDepthFirstSearchOrder(true))
            {
                var element = graph.Nodes.Where(x => x.Guid == node.Guid);

                var group = node as ParameterGroup;
                if (group != null)
                {
                    var name = (group.GetParameters()
                                    .Where(x => x.PropertyName == "Name")
                                    .SingleOrDefault() as NextDesignerElements.Parameters.ParameterString)?.Value;

                    // Groups without a usable name still get an item, labelled with this fixed
                    // text.
                    if (name == null)
                    {
                        name = "Line Test";
                    }

                    var eb = new ElementBasedItem(node.Guid,
                                     name,
                                            group.GetType().Name);

                    // Child items are created without children of their own; children that are not
                    // parameter groups are skipped.
                    foreach (var child in node.GetAllChildren(hierarchy))
                    {
                        var childParameterGroup = child as ParameterGroup;
                        if (childParameterGroup != null)
                        {
                            var childName = (childParameterGroup.GetParameters()
                                                .Where(x => x.PropertyName == "Name")
                                                .SingleOrDefault() as NextDesignerElements.Parameters.ParameterString)?.Value;

                            if (childName == null)
                            {
                                childName = "Line Test";
                            }

                            eb.Childrens.Add(
                                new ElementBasedItem(
                                    child.Guid,
                                    childName,
                                    childParameterGroup.GetType().Name));
                        }
                    }

                    elements.Add(eb);
                }
            }

            return elements;
        }
    }
}
