/*
 * Extension methods that walk the visual tree lazily with VisualTreeHelper: one yields the direct
 * children of an element, and the other yields all descendant FrameworkElements level by level.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace System.Windows.Controls
{
    internal static class VisualTreeExtensions
    {
        internal static IEnumerable<DependencyObject> GetVisualChildren(this DependencyObject parent)
        {
            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int counter = 0; counter < childCount; counter++)
            {
                yield return VisualTreeHelper.GetChild(parent, counter);
            }
        }

        internal static IEnumerable<FrameworkElement> GetLogicalChildrenBreadthFirst(this FrameworkElement parent)
        {
            // The parent itself is not yielded, and children that are not FrameworkElements are
            // dropped along with their whole subtrees; for parent → A, B and A → C, the order is
            // A, B, C.
            var queue = new Queue<FrameworkElement>(parent.GetVisualChildren().OfType<FrameworkElement>());
            while (queue.Count > 0)
            {
                FrameworkElement child = queue.Dequeue();
                yield return child;
                foreach (var item in child.GetVisualChildren().OfType<FrameworkElement>())
                {
                    queue.Enqueue(item);
                }
            }
        }
    }
}
