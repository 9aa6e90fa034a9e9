/*
 * Code-behind for the warning notification view; the constructor only loads the XAML layout.
 */
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs.Notifications
{
    [UsedImplicitly]
    public partial class NotificationWarningView
    {
        public NotificationWarningView()
        {
            InitializeComponent();
        }
    }
}
