// Stand-in of Notifications.Wpf's NotificationArea for building and running the BrasaRio client without the
// vendor's library: a plain list of the notifications shown in it, found by its Name while it is loaded;
// a click on a notification closes it.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Notifications.Wpf.Controls
{
    public class NotificationArea : ItemsControl
    {
        internal static readonly List<NotificationArea> LoadedAreas = new List<NotificationArea>();

        public NotificationArea()
        {
            Loaded += (sender, e) => LoadedAreas.Add(this);
            Unloaded += (sender, e) => LoadedAreas.Remove(this);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (ContainerFromElement(this, e.OriginalSource as DependencyObject) is DependencyObject container)
                Items.Remove(ItemContainerGenerator.ItemFromContainer(container));
        }
    }
}
