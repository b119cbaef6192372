using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace AuxControls
{
    /// <summary>
    /// Visual tree searches.
    /// </summary>
    public static class UiHelper
    {
        /// <summary>
        /// The nearest visual ancestor of type T, the element itself not included; null if none.
        /// </summary>
        public static T FindVisualParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null && (child = VisualTreeHelper.GetParent(child)) != null)
            {
                if (child is T parent)
                {
                    return parent;
                }
            }

            return null;
        }

        /// <summary>
        /// The visual children of an element; with recursive, all its visual descendants.
        /// </summary>
        public static IEnumerable<DependencyObject> GetChildren(DependencyObject parent, bool recursive)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                yield return child;
                if (recursive)
                {
                    foreach (var descendant in GetChildren(child, true))
                    {
                        yield return descendant;
                    }
                }
            }
        }

        /// <summary>
        /// The first visual descendant of type T named childName; null if none.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, string childName) where T : FrameworkElement
        {
            foreach (var child in GetChildren(parent, true))
            {
                if (child is T element && element.Name == childName)
                {
                    return element;
                }
            }

            return null;
        }
    }
}
