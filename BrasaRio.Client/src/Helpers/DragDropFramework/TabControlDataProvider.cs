using System.Windows;
using System.Windows.Controls;

namespace BrasaRio.Client.Helpers.DragDropFramework
{
    /// <summary>
    /// Drags a tab of a TabControl; TabControlDataConsumer moves it to the place it is dropped.
    /// </summary>
    public class TabControlDataProvider<TContainer, TObject> : DataProviderBase<TContainer, TObject>
        where TContainer : TabControl
        where TObject : TabItem
    {
        public TabControlDataProvider(string dataFormatString)
            : base(dataFormatString)
        {
        }

        public override DragDropEffects AllowedEffects => DragDropEffects.Move | DragDropEffects.Link;

        public override DataProviderActions DataProviderActions => DataProviderActions.QueryContinueDrag | DataProviderActions.GiveFeedback;

        /// <summary>
        /// Only a tab of this TabControl, not one of a TabControl shown inside it.
        /// </summary>
        public override bool IsSupportedContainerAndObject(bool initFlag, object dragSourceContainer, object dragSourceObject, object dragOriginalSourceObject)
        {
            return base.IsSupportedContainerAndObject(initFlag, dragSourceContainer, dragSourceObject, dragOriginalSourceObject)
                && ItemsControl.ItemsControlFromItemContainer(dragSourceObject as TabItem) == dragSourceContainer;
        }

        /// <summary>
        /// The consumer has already moved the tab in its list.
        /// </summary>
        public override void Unparent()
        {
        }
    }
}
