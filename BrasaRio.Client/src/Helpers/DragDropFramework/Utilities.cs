using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrasaRio.Client.Helpers.DragDropFramework
{
    /// <summary>
    /// Walks of the visual tree that the drag-and-drop handlers use.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// The element itself if it is a T, else its nearest visual (or logical) ancestor that is.
        /// </summary>
        public static T FindParentControlIncludingMe<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null && !(child is T))
                child = GetParent(child);

            return child as T;
        }

        public static T FindParentControlExcludingMe<T>(DependencyObject child) where T : DependencyObject
        {
            return child == null ? null : FindParentControlIncludingMe<T>(GetParent(child));
        }

        /// <summary>
        /// The first ScrollViewer inside the element (the element itself if it is one).
        /// </summary>
        public static ScrollViewer GetScrollViewer(this DependencyObject element)
        {
            return element as ScrollViewer ?? element.GetVisualChild<ScrollViewer>();
        }

        /// <summary>
        /// The first T among the element's visual descendants, breadth first.
        /// </summary>
        public static T GetVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;

            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
                if (VisualTreeHelper.GetChild(parent, i) is T found)
                    return found;

            for (var i = 0; i < count; i++)
                if (VisualTreeHelper.GetChild(parent, i).GetVisualChild<T>() is T found)
                    return found;

            return null;
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            // Content elements (a Run in a TextBlock) have no visual parent.
            return child is Visual || child is System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child)
                : LogicalTreeHelper.GetParent(child);
        }
    }
}
