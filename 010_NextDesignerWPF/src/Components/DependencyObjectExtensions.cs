/*
 * Walks the WPF visual tree depth-first and lazily through nested iterators, yielding each child
 * before its own descendants. GetVisualDescendant returns the first descendant of type T in that
 * order, or null when none exists or the start object is null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;

namespace NextDesignerWPF.Components
{
    public static class DependencyObjectExtensions
    {
        public static T GetVisualDescendant<T>(this DependencyObject visual)
            where T : DependencyObject
        {
            return GetVisualDescendants(visual).FirstOrDefault(d => d is T) as T;
        }

        public static IEnumerable<DependencyObject> GetVisualDescendants
            (this DependencyObject visual)
        {
            if (visual == null) yield break;

            // The child count is read once when the loop starts.
            for (int i = 0, count = VisualTreeHelper.GetChildrenCount(visual); i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(visual, i);
                yield return child;

                foreach (DependencyObject descendant in GetVisualDescendants(child))
                    yield return descendant;
            }
        }
    }
}
