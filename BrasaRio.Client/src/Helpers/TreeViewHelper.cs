/*
 * Gives a TreeView a bindable SelectedItem through an attached property. The first change on a
 * TreeView creates a TreeViewSelectedItemBehavior and keeps it in a static map. The behaviour
 * copies the view's own selection changes back into the attached property and receives each new
 * value of that property. The IsValidItem flag decides whether a new value is accepted or the
 * previously held item is selected again after the next layout pass.
 */
using System.Windows;
using System.Windows.Controls;
using BrasaRio.Client.Core.Models;
using System.Collections.Generic;
using System;

namespace BrasaRio.Client.Helpers
{
    public class TreeViewHelper
    {
        /// <summary>
        /// Holds one behaviour per TreeView; entries are never removed.
        /// </summary>
        private static Dictionary<DependencyObject, TreeViewSelectedItemBehavior> behaviors = new Dictionary<DependencyObject, TreeViewSelectedItemBehavior>();

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.RegisterAttached(
                "SelectedItem",
                typeof(object),
                typeof(TreeViewHelper),
                new UIPropertyMetadata(null, SelectedItemChanged));

        public static object GetSelectedItem(DependencyObject obj) => obj.GetValue(SelectedItemProperty);
        public static void SetSelectedItem(DependencyObject obj, object value) => obj.SetValue(SelectedItemProperty, value);

        public static readonly DependencyProperty IsValidItemProperty = DependencyProperty.RegisterAttached("IsValidItem", typeof(bool), typeof(TreeViewHelper));
        public static bool GetIsValidItem(DependencyObject obj) => (bool)obj.GetValue(IsValidItemProperty);
        public static void SetIsValidItem(DependencyObject obj, bool value) => obj.SetValue(IsValidItemProperty, value);

        private static void SelectedItemChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Values set on elements other than a TreeView are ignored.
            if (!(obj is TreeView)) return;
            if (!behaviors.ContainsKey(obj))
                behaviors.Add(obj, new TreeViewSelectedItemBehavior(obj as TreeView));
            behaviors[obj].ChangeSelectedItem(e.NewValue);
        }

        private class TreeViewSelectedItemBehavior
        {
            TreeView view;
            ISelectable selectedItem = null;
            public TreeViewSelectedItemBehavior(TreeView view)
            {
                this.view = view;
                // Writes each selection made in the view back into the attached property, whose
                // change callback then passes the value to ChangeSelectedItem.
                view.SelectedItemChanged += (sender, e) => SetSelectedItem(view, e.NewValue);
            }
            /// <summary>
            /// The first value is always stored. After that, the same item only refocuses the view.
            /// With IsValidItem false, the new value is rejected and the held item is selected
            /// again; otherwise the new value becomes the held item. A non-null value that is not
            /// ISelectable fails the cast.
            /// </summary>
            internal void ChangeSelectedItem(object p)
            {
                if (selectedItem != null)
                {
                    if (p == selectedItem)
                    {
                        view.Focus();
                    }
                    else if (GetIsValidItem(view) == false)
                    {
                        EventHandler e = null;
                        // A one-shot handler: on the first LayoutUpdated it removes itself, then
                        // sets IsSelected on the held item.
                        e = (sender, args) => { view.LayoutUpdated -= e; if (selectedItem != null) selectedItem.IsSelected = true; };
                        view.LayoutUpdated += e;
                    }
                    else
                        selectedItem = (ISelectable)p;
                }
                else
                    selectedItem = (ISelectable)p;
            }
        }
    }
}
