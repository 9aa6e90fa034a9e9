/*
 * Builds the dialog from XAML, then focuses the password box so the user can type at once.
 */
namespace BrasaRio.Client.Dialogs
{
    using BrasaRio.Client.Core.Annotations;

    [UsedImplicitly]
    public partial class RepromptPasswordView
    {
        public RepromptPasswordView()
        {
            InitializeComponent();
            PasswordBox.Focus();
        }
    }
}
