using System.Windows.Media;

namespace System.Windows.Controls
{
    internal static class VisualStatesHelper
    {
        /// <summary>
        /// The root of a control's template: its one visual child, or null when it has none or
        /// several.
        /// </summary>
        internal static FrameworkElement GetImplementationRoot(DependencyObject dependencyObject)
        {
            return VisualTreeHelper.GetChildrenCount(dependencyObject) == 1
                ? VisualTreeHelper.GetChild(dependencyObject, 0) as FrameworkElement
                : null;
        }
    }
}
