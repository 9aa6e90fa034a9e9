/*
 * Code-behind for a dialog view; its constructor only loads the XAML layout.
 */
namespace BrasaRio.Client.Dialogs
{
    using BrasaRio.Client.Core.Annotations;

    [UsedImplicitly]
    public partial class CannotRestoreView
    {
        public CannotRestoreView()
        {
            InitializeComponent();
        }
    }
}
