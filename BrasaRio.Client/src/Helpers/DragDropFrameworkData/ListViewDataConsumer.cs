using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BrasaRio.Client.Core.Concrete.Components.Tab.LeftBar;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Helpers.DragDropFramework;
using Newtonsoft.Json;

namespace BrasaRio.Client.Helpers.DragDropFrameworkData
{
    /// <typeparam name="TContainer">The type of the container.</typeparam>
    /// <typeparam name="TObject">The type of the object.</typeparam>
    /// <seealso cref="DataConsumerBase" />
    public class ListViewDataConsumer<TContainer, TObject> : DataConsumerBase where TContainer : ItemsControl where TObject : FrameworkElement
    {
        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="ListViewDataConsumer{TContainer, TObject}" />
        ///     class.
        /// </summary>
        /// <param name="dataFormats">Array of data formats to consume.</param>
        public ListViewDataConsumer(string[] dataFormats) : base(dataFormats)
        {
        }

        /// <summary>
        ///     The data consumer actions.
        /// </summary>
        public override DataConsumerActions DataConsumerActions => DataConsumerActions.DragEnter | DataConsumerActions.DragOver | DataConsumerActions.Drop;

        /// <summary>
        ///     Handles Drag Enter For The Target Control
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DragEventArgs" /> instance containing the event data.</param>
        public override void DropTarget_DragEnter(object sender, DragEventArgs e)
        {
            base.DropTarget_DragEnter(sender, e);
            DragOverOrDrop(false, e);
        }

        /// <summary>
        ///     Handles Drag Over For The Target Control
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DragEventArgs" /> instance containing the event data.</param>
        public override void DropTarget_DragOver(object sender, DragEventArgs e) { DragOverOrDrop(false, e); }


        /// <summary>
        ///     Handles Drop For The Target Control
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DragEventArgs" /> instance containing the event data.</param>
        public override void DropTarget_Drop(object sender, DragEventArgs e) { DragOverOrDrop(true, e); }

        /// <summary>
        ///     Drags over or drop.
        /// </summary>
        /// <param name="bDrop">if set to <c>true</c> [b drop].</param>
        /// <param name="e">The <see cref="DragEventArgs" /> instance containing the event data.</param>
        private void DragOverOrDrop(bool bDrop, DragEventArgs e)
        {
            // The payload may arrive as the in-process object or, when it comes through the
            // virtual data object, as a JSON memory stream.
            object dataObject   = GetData(e);
            ListViewViewModelDrag dragViewModel = dataObject as ListViewViewModelDrag;

            // The JSON stream is UTF-8 encoded, so it is decoded as UTF-8 to keep every
            // character intact.
            if (dataObject is MemoryStream memory && JsonConvert.DeserializeObject(Encoding.UTF8.GetString(memory.ToArray()), typeof(ListViewViewModelDrag)) is ListViewViewModelDrag vmd)
                dragViewModel = vmd;

            if (dragViewModel is ListViewViewModelDrag)
            {
                e.Effects = DragDropEffects.Move;
                e.Handled = true;

                // Fall back to a StackPanel so that drops on the favourites panel header are
                // accepted too.
                FrameworkElement parentTarget = Utilities.FindParentControlIncludingMe<ListView>(e.Source as DependencyObject);

                if ( parentTarget is null)
                    parentTarget = Utilities.FindParentControlIncludingMe<StackPanel>(e.Source as DependencyObject);

                System.Windows.Controls.ListViewItem hitObject        = Utilities.FindParentControlIncludingMe<System.Windows.Controls.ListViewItem>(e.OriginalSource as DependencyObject);

                if (parentTarget != null)
                {
                    if (bDrop)
                    {
                        BrasaRioTabViewModel workSpace = parentTarget.DataContext as BrasaRioTabViewModel;

                        if (hitObject != null)
                        {
                            Core.Models.ListViewItem descriptor = hitObject.DataContext as Core.Models.ListViewItem;
                            
                            // Trash is detected by path only. The drop has to land on an item
                            // inside a "/Trash/" path for the selected items to be trashed.
                            if (descriptor !=null && descriptor.Path.ToString().Contains("/Trash/"))
                                workSpace?.MoveToTrash.Execute(dragViewModel?.SelectedItems);
                        }

                        // A drop on any StackPanel adds favourites, as does a drop on the list
                        // named "Favourites".
                        if ( parentTarget is StackPanel || parentTarget.Name == "Favourites")
                            workSpace?.AddFavourites.Execute(dragViewModel?.SelectedItems);  
                        
                        if ( parentTarget is StackPanel panel)
                         Utilities.GetVisualChild<ToggleButton>(panel).IsChecked = true;
                    }

                    e.Effects = DragDropEffects.Move;
                    e.Handled = true;
                }

                else
                {
                    // Targets with no matching parent reject the drop, but the event is still
                    // handled.
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            }
        }
    }
}
