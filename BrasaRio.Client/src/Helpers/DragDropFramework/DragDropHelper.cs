using System.Windows;

namespace BrasaRio.Client.Helpers.DragDropFramework
{
    /// <summary>
    /// Joins data providers (drag sources) and data consumers (drop targets) to their elements,
    /// and marks the row a drop would merge into.
    /// </summary>
    public static class DragDropHelper
    {
        /// <summary>
        /// True on the row a dragged file is dropped onto as a new version; styles show it.
        /// </summary>
        public static readonly DependencyProperty IsMergingDragProperty =
            DependencyProperty.RegisterAttached("IsMergingDrag", typeof(bool), typeof(DragDropHelper), new PropertyMetadata(false));

        public static bool GetIsMergingDrag(DependencyObject obj) => (bool)obj.GetValue(IsMergingDragProperty);

        public static void SetIsMergingDrag(DependencyObject obj, bool value) => obj.SetValue(IsMergingDragProperty, value);

        public static void AddDataProvider<TContainer, TObject>(UIElement dragSource, DataProviderBase<TContainer, TObject> provider)
            where TContainer : UIElement
            where TObject : UIElement
        {
            dragSource.PreviewMouseLeftButtonDown += provider.DragSource_PreviewMouseLeftButtonDown;
            dragSource.PreviewMouseMove += provider.DragSource_PreviewMouseMove;
            dragSource.PreviewMouseLeftButtonUp += provider.DragSource_PreviewMouseLeftButtonUp;
            if ((provider.DataProviderActions & DataProviderActions.QueryContinueDrag) != 0)
                dragSource.QueryContinueDrag += provider.DragSource_QueryContinueDrag;
            if ((provider.DataProviderActions & DataProviderActions.GiveFeedback) != 0)
                dragSource.GiveFeedback += provider.DragSource_GiveFeedback;
        }

        public static void AddDataConsumer(UIElement dropTarget, IDataConsumer consumer)
        {
            dropTarget.AllowDrop = true;
            var actions = consumer.DataConsumerActions;
            if ((actions & DataConsumerActions.DragEnter) != 0)
                dropTarget.DragEnter += consumer.DropTarget_DragEnter;
            if ((actions & DataConsumerActions.DragOver) != 0)
                dropTarget.DragOver += consumer.DropTarget_DragOver;
            if ((actions & DataConsumerActions.Drop) != 0)
                dropTarget.Drop += consumer.DropTarget_Drop;
            if ((actions & DataConsumerActions.DragLeave) != 0)
                dropTarget.DragLeave += consumer.DropTarget_DragLeave;
        }
    }
}
