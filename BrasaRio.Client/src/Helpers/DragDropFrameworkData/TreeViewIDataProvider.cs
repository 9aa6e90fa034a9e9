using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BrasaRio.Client.Helpers.DragDropFrameworkData
{
    using BrasaRio.Client.Core.Models;
    using BrasaRio.Client.Helpers.DragDropFramework;

    /// <typeparam name="TContainer">The type of the t container.</typeparam>
    /// <typeparam name="TObject">The type of the t object.</typeparam>
    /// <seealso cref="DataProviderBase{TContainer, TObject}" />
    public class TreeViewIDataProvider<TContainer, TObject> : DataProviderBase<TContainer, TObject> where TContainer : ItemsControl where TObject : TreeViewItem
    {
        public readonly Cursor MovePageCursor = Cursors.Cross;

        /// <summary>
        /// Initializes a new instance of the <see cref="TreeViewIDataProvider{TContainer, TObject}"/> class.
        /// </summary>
        /// <param name="dataFormatString">The data format string.</param>
        public TreeViewIDataProvider(string dataFormatString) : base(dataFormatString) { }

        /// <summary>
        /// Gets the allowed effects.
        /// </summary>
        /// <value>The allowed effects.</value>
        public override DragDropEffects AllowedEffects => DragDropEffects.Move | DragDropEffects.Link;

        /// <summary>
        /// Gets the data provider actions.
        /// </summary>
        /// <value>The data provider actions.</value>
        public override DataProviderActions DataProviderActions => DataProviderActions.GiveFeedback;

        /// <summary>
        /// Sources the target state.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="GiveFeedbackEventArgs"/> instance containing the event data.</param>
        public override void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Move and Link set their own cursors through Mouse.OverrideCursor, which stays in
            // force after the drag until something resets it.
            if (e.Effects == DragDropEffects.Move)
            {
                e.UseDefaultCursors = false;
                Mouse.OverrideCursor = MovePageCursor;
                e.Handled = true;
                return;
            }

            if (e.Effects == DragDropEffects.Link)
            {
                e.UseDefaultCursors = false;
                Mouse.OverrideCursor = Cursors.Arrow;
                e.Handled = true;
                return;
            }

            // For other effects the default cursors are still suppressed, so the last override
            // cursor remains.
            e.UseDefaultCursors = false;
            e.Handled = true;
        }

        /// <summary>
        /// Determines whether [is supported container and object] [the specified initialize flag].
        /// </summary>
        /// <param name="initFlag">if set to <c>true</c> [initialize flag].</param>
        /// <param name="dragSourceContainer">The drag source container.</param>
        /// <param name="dragSourceObject">The drag source object.</param>
        /// <param name="dragOriginalSourceObject">The drag original source object.</param>
        /// <returns><c>true</c> if supported; otherwise <c>false</c>.</returns>
        public override bool IsSupportedContainerAndObject(bool initFlag, object dragSourceContainer, object dragSourceObject, object dragOriginalSourceObject)
        {
            bool retVal = base.IsSupportedContainerAndObject(initFlag, dragSourceContainer, dragSourceObject, dragOriginalSourceObject);

            // The tooltip is only built when the drag starts; its name is null when the header is
            // not a TemplateTreeItem.
            if (initFlag)
                if (dragSourceObject is TreeViewItem content)
                    SourceToolTip = new List<ListViewItemElement> { new ListViewItemElement { Name = (content.Header as Core.Models.TemplateTreeItem)?.Title} };

            return retVal;
        }

        /// <summary>
        /// Method that's called on Drag and Move to remove the source object from the View
        /// </summary>
        public override void Unparent()
        {
            TObject dragSourceObject       = SourceObject as TObject;
            TContainer dragSourceContainer = SourceContainer as TContainer;

            if (dragSourceContainer != null && dragSourceObject !=null)
                (dragSourceContainer.ItemsSource as System.Collections.IList)?.Remove(dragSourceObject);
        }
    }
}
