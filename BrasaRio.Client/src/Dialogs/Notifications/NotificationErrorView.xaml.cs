/*
 * Code-behind for the error notification view; the constructor only loads the XAML layout.
 */
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs.Notifications
{
    [UsedImplicitly]
    public partial class NotificationErrorView
    {
        public NotificationErrorView()
        {
            InitializeComponent();
        }
    }
}
