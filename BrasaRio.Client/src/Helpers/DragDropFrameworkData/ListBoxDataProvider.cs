/*
 * Supplies drag data for items dragged out of an ItemsControl whose item containers are
 * FrameworkElements, advertising Move and Link effects. When a drag starts on a TextBlock, its
 * text becomes a one-entry tooltip list. After the drag ends, Unparent removes the dragged item's
 * data object from the source list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Helpers.DragDropFramework;

namespace BrasaRio.Client.Helpers.DragDropFrameworkData
{
    /// <summary>
    /// Basic implementation of the DataProvider base that handles the ListBox item data
    /// </summary>
    public class ListBoxDataProvider<TContainer, TObject> : DataProviderBase<TContainer, TObject>
    where TContainer:ItemsControl
    where TObject:FrameworkElement
    {

        #region Constructor
        public ListBoxDataProvider(string dataFormatString)
            :base(dataFormatString)
        {   
        }
        #endregion
        #region Inherited Property Overrides

        /// <summary>
        /// The drop target can only pick Move or Link; a target asking for Copy gets no allowed
        /// effect.
        /// </summary>
        public override DragDropEffects AllowedEffects
        {
            get
            {
                return DragDropEffects.Move
                       | DragDropEffects.Link;
            }
        }

        /// <summary>
        /// Only these two handlers are wired to the drag source, so GiveFeedback and
        /// QueryContinueDrag are the only source events this provider sees.
        /// </summary>
        public override DataProviderActions DataProviderActions
        {
            get
            {
                return DataProviderActions.QueryContinueDrag
                    | DataProviderActions.GiveFeedback;
            }
        }
        #endregion
        #region Inherited Method Overrides
        /// <summary>
        /// Only a pure Move or pure Link effect is marked handled; any other effect, including
        /// None, falls through to the default feedback handling.
        /// </summary>
        public override void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            if (e.Effects == DragDropEffects.Move)
            {
                // Set this to true so the OS handles the cursors unless you have your own.  
                e.UseDefaultCursors = true;

                e.Handled = true;
            }
            else if (e.Effects == DragDropEffects.Link)
            {
                // Set this to true so the OS handles the cursors unless you have your own.  
                e.UseDefaultCursors = true;

                e.Handled = true;
            }
        }
        
        /// <summary>
        /// The base decides whether the drag is supported and its result is returned unchanged;
        /// this override only adds the tooltip data.
        /// </summary>
        public override bool IsSupportedContainerAndObject(bool initFlag, object dragSourceContainer, object dragSourceObject, object dragOriginalSourceObject)
        {
            bool result = base.IsSupportedContainerAndObject(initFlag, dragSourceContainer, dragSourceObject,dragOriginalSourceObject);
            if (initFlag)
            {
                // The tooltip is set only on the initial call and only when the pointer went down
                // on a TextBlock, so dragging from an icon or padding leaves SourceToolTip as it
                // was.
                if (dragOriginalSourceObject is TextBlock textBlock)
                {
                    SourceToolTip = new List<ListViewItemElement>
                    {
                        new ListViewItemElement { Name = textBlock.Text }
                    };
                }
            }
            return result;
        }
        /// <summary>
        /// Removes the dragged item from the source list.
        /// </summary>
        public override void Unparent()
        {
            TObject sourceObject = (SourceObject as TObject);
            if (SourceContainer is TContainer container && sourceObject != null)
            {
                // When ItemsSource is not an IList, for example when items were added directly to
                // Items, nothing is removed.
                if ((container.ItemsSource as IList) is not { } itemsSource)
                {
                    return;
                }
                // The item is removed by its DataContext, the bound data object, not by the visual
                // container; Remove on a list that lacks it does nothing.
                itemsSource.Remove(sourceObject.DataContext);
            }
        }
        #endregion
    }
}
