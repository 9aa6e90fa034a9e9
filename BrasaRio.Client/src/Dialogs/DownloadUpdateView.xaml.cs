/*
 * Loads the update download dialog's XAML. Centering, owner and closing cleanup are inherited from
 * BaseDialogWindow.
 */
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs
{
    /// <summary>
    /// Interaction logic for DownloadUpdateView.
    /// </summary>
    [UsedImplicitly]
    public partial class DownloadUpdateView : BaseDialogWindow
    {
        public DownloadUpdateView()
        {
            InitializeComponent();
        }
    }
}
