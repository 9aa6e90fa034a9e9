/*
 * Each UpdateSelection call checks every item's container against the band: covered, unselected
 * items are selected and recorded, and items leaving the band are unselected only if recorded.
 * Reset empties the record when a new band starts. OverlapsSelectedItem tests an area against
 * selected items only.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BrasaRio.Client.Helpers.DragDropFramework
{
    /// <summary>
    /// Selects the items whose containers a rubber band covers. Rectangles are in the control's
    /// coordinates. The selection held at Reset stays; the band adds to it.
    /// </summary>
    public sealed class ItemsControlSelector
    {
        private readonly MultiSelector itemsControl;
        private readonly HashSet<object> selectedByBand = new HashSet<object>();

        public ItemsControlSelector(MultiSelector itemsControl)
        {
            this.itemsControl = itemsControl;
        }

        public void Reset()
        {
            selectedByBand.Clear();
        }

        public bool OverlapsSelectedItem(Rect area)
        {
            foreach (var item in itemsControl.SelectedItems)
                if (ContainerBounds(item) is Rect bounds && bounds.IntersectsWith(area))
                    return true;

            return false;
        }

        public void UpdateSelection(Rect area)
        {
            foreach (var item in itemsControl.Items)
            {
                var covered = ContainerBounds(item) is Rect bounds && bounds.IntersectsWith(area);
                if (covered && !itemsControl.SelectedItems.Contains(item))
                {
                    itemsControl.SelectedItems.Add(item);
                    selectedByBand.Add(item);
                }
                else if (!covered && selectedByBand.Remove(item))
                {
                    // Remove is false for items selected before the band, so shrinking the band
                    // never unselects them.
                    itemsControl.SelectedItems.Remove(item);
                }
            }
        }

        /// <summary>
        /// Null for an item that has no realized, visible container.
        /// </summary>
        private Rect? ContainerBounds(object item)
        {
            if (!(itemsControl.ItemContainerGenerator.ContainerFromItem(item) is FrameworkElement container) || !container.IsVisible)
                return null;

            // The container's origin is mapped into the control's coordinates to match the band; a
            // container at (0,40) sized 200x60 gives (0,40,200,60), which a band from y 90 to 120
            // intersects.
            var topLeft = container.TranslatePoint(new Point(), itemsControl);
            return new Rect(topLeft, new Size(container.ActualWidth, container.ActualHeight));
        }
    }
}
