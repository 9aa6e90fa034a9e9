using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Helpers.DragDropFramework
{
    /// <summary>
    /// A drag source: a press on a TObject inside a TContainer arms the drag, and moving the mouse
    /// past the system drag distance starts it with the data object of SetData. When the drop
    /// target moved the data, Unparent takes the object away from its source.
    /// </summary>
    public abstract class DataProviderBase<TContainer, TObject>
        where TContainer : UIElement
        where TObject : UIElement
    {
        private Point dragStart;
        private bool armed;

        protected DataProviderBase(string dataFormatString)
        {
            DataFormatString = dataFormatString;
        }

        public string DataFormatString { get; }

        public object SourceContainer { get; protected set; }

        public object SourceObject { get; protected set; }

        /// <summary>
        /// The items a drop target shows while the drag passes over it.
        /// </summary>
        public List<ListViewItemElement> SourceToolTip { get; protected set; }

        /// <summary>
        /// Set when the source's content changed since the press, so the armed drag is dropped.
        /// </summary>
        public bool ContextChanged { get; protected set; }

        public abstract DragDropEffects AllowedEffects { get; }

        public abstract DataProviderActions DataProviderActions { get; }

        public virtual bool IsContextChanged(object dragSourceContainer) => ContextChanged;

        /// <summary>
        /// On the press (initFlag) the container and object are remembered as the drag's source.
        /// </summary>
        public virtual bool IsSupportedContainerAndObject(bool initFlag, object dragSourceContainer, object dragSourceObject, object dragOriginalSourceObject)
        {
            if (initFlag)
            {
                SourceContainer = dragSourceContainer;
                SourceObject = dragSourceObject;
            }

            return dragSourceContainer is TContainer && dragSourceObject is TObject;
        }

        /// <summary>
        /// The data the drag carries: this provider under its format.
        /// </summary>
        public virtual DataObject SetData() => new DataObject(DataFormatString, this);

        public abstract void Unparent();

        public virtual void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var sourceObject = Utilities.FindParentControlIncludingMe<TObject>(e.OriginalSource as DependencyObject);
            armed = IsSupportedContainerAndObject(true, sender, sourceObject, e.OriginalSource);
            dragStart = e.GetPosition(null);
        }

        public virtual void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!armed || e.LeftButton != MouseButtonState.Pressed)
                return;

            var delta = e.GetPosition(null) - dragStart;
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            armed = false;
            if (IsContextChanged(sender) || !IsSupportedContainerAndObject(false, sender, SourceObject, e.OriginalSource))
                return;

            var effects = DragDrop.DoDragDrop((DependencyObject)sender, SetData(), AllowedEffects);
            if ((effects & DragDropEffects.Move) != 0)
                Unparent();
        }

        public virtual void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            armed = false;
        }

        /// <summary>
        /// Escape cancels the drag, releasing the button drops.
        /// </summary>
        public virtual void DragSource_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed)
            {
                e.Action = DragAction.Cancel;
                e.Handled = true;
            }
        }

        public virtual void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            e.UseDefaultCursors = true;
            e.Handled = true;
        }
    }
}
