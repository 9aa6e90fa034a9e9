using Autofac;
using BrasaRio.Client.Code;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Helpers.DragDropFramework;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BrasaRio.Client.Helpers.DragDropFrameworkData
{
    /// <summary>
    /// A DataProviderBase Implementation.  This class provides all the functionality required to initiate a 
    /// drag drop operation from a data grid.
    /// <typeparam name="TContainer">Container Type</typeparam>
    /// <typeparam name="TObject">Source Object</typeparam>
    /// </summary>        
    public class TreeGridDataProvider<TContainer, TObject> : DataProviderBase<TContainer, TObject>
        where TContainer : UIElement
        where TObject : UIElement
    {        
        #region Variables
        /// <summary>
        /// Filled only when a drag starts with initFlag set on a list view grid, and handed to the
        /// data object in SetData. It stays null until then.
        /// </summary>
        List<ListViewItemElement> list;

        private readonly DataObjectHelper dataObjectHelper;
        #endregion

        #region Construction
        public TreeGridDataProvider(string dataFormatString) : base(dataFormatString)
        {
            // Resolved from the shared Autofac container, so DataObjectHelper must be registered
            // before any provider is built.
            dataObjectHelper = ServiceProviders.Container.Resolve<DataObjectHelper>();
            
        }
        #endregion

        #region DataProviderBase Implementation

        public override DragDropEffects AllowedEffects =>
            DragDropEffects.Copy | DragDropEffects.Link | DragDropEffects.Move;

        public override DataProviderActions DataProviderActions =>
            DataProviderActions.QueryContinueDrag | DataProviderActions.GiveFeedback;

        /// <summary>
        /// Use the default cursors for feedback.
        /// </summary>
        public override void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            e.UseDefaultCursors = true;
            e.Handled = true;            
        }

        /// <summary>
        /// Create a DataObject that will contain our data.
        /// </summary>
        public override DataObject SetData()
        {
            // Only a grid bound to a ListViewViewModel gets the helper's data object. Any other
            // source falls back to the base implementation.
            if ((SourceContainer as DataGrid)?.DataContext is ListViewViewModel lv)            
                return dataObjectHelper.CreateDragDataObject(list, lv);            

            return base.SetData();
        }

        // discover if the drag source context has changed such that the data change should commence again
        public override bool IsContextChanged(object dragSourceContainer)
        {
            if (dragSourceContainer is DataGrid dataGrid)
            {
                var context = dataGrid.DataContext as ListViewViewModel;
                if (context is not null)
                {
                    // RootChanged acts as a one-shot flag. Reading it here clears it, so only the
                    // first check after a root change reports a changed context.
                    ContextChanged = context.RootChanged;
                    if (context.RootChanged)
                        context.RootChanged = false;
                }
            }

            return ContextChanged;
        }

        /// <summary>
        /// Collects the tool tip info for the dragged rows.
        /// A drag that starts in a TextBox of a row outside a list view is not supported.
        /// </summary>
        public override bool IsSupportedContainerAndObject(bool initFlag, object dragSourceContainer, object dragSourceObject, object dragOriginalSourceObject)
        {
            // The base result is kept and returned. The branches below only collect tooltip data,
            // except for the TextBox case, which vetoes the drag.
            bool isSupported = base.IsSupportedContainerAndObject(initFlag, dragSourceContainer, dragSourceObject,
                dragOriginalSourceObject);

            if (dragSourceContainer is DataGrid dataGrid)
            {
                //Check our Context
                if (dataGrid.DataContext is ListViewViewModel context)
                {
                    if (initFlag)
                    {
                        //build tool tip
                        list = new List<ListViewItemElement>();

                        //check our source, if it is a row, then there is only one item
                        if (dragSourceObject is DataGridRow sourceRow)
                        {
                            // Dragging a row that is not selected drags just that row. Dragging a
                            // selected row drags the whole current selection.
                            if (!sourceRow.IsSelected)
                            {
                                list.Add((ListViewItemElement) sourceRow.Item);
                            }
                            else
                            {
                                foreach (var item in context.SelectedItems)
                                    list.Add(item);
                            }
                        }
                        // When the source object is not a row, the tooltip is set to an empty
                        // list.
                        SourceToolTip = list;
                    }
                }
                else if (initFlag)
                {
                    //check if out source is a row - would be odd for it not to be
                    if (dragSourceObject is DataGridRow dataGridRow)
                    {
                        //check to see if the drag source originated from a control that can edit item
                        if (Utilities.FindParentControlIncludingMe<TextBox>(dragOriginalSourceObject as DependencyObject) != null)
                            return false;

                        // Grids that are not list views hold tag values. The tooltip name is the
                        // picklist title if there is one, otherwise the object tag name, and null
                        // when the context is neither.
                        SourceToolTip = new List<ListViewItemElement>()
                        {
                            new ListViewItemElement()
                            {
                                Name = (dataGridRow.DataContext as Core.Models.Tags.IconPickListValue)?.Title?.ToString() ?? (dataGridRow.DataContext as Core.Models.Tags.ObjectTagValue)?.Name,                                
                            }
                        };
                    }
                }
            }

            return isSupported;
        }

        /// <summary>
        /// Called after the eDragDropEffect has returned from the drag drop framework.
        /// </summary>
        public override void Unparent()
        {
        }
#endregion
    }
}
