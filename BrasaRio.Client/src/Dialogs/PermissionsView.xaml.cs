/*
 * Dialog view code-behind whose constructor only builds the XAML visual tree.
 */
namespace BrasaRio.Client.Dialogs
{
    using BrasaRio.Client.Core.Annotations;

    [UsedImplicitly]
    public partial class PermissionsView
    {
        public PermissionsView()
        {
            InitializeComponent();
        }
    }
}
