/*
 * Dialog code-behind that focuses the host text box on open. When the dialog closes, it asks the
 * owner window's shell view model to remove the shade from its main view.
 */
using System.Diagnostics.CodeAnalysis;
using BrasaRio.Client.Components.Shell;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs
{
    [UsedImplicitly]
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class ConnectionDetailsView : BaseDialogWindow
    {
        public ConnectionDetailsView()
        {
            InitializeComponent();
            ConnectionHostTextBox.Focus();
        }

        protected override void OnWindowClosing()
        {
            base.OnWindowClosing();
            // The base closing logic runs first. Shade removal is skipped when the owner's data
            // context is not a ShellViewModel, and ?. skips it when Main is null.
            if (Owner.DataContext is ShellViewModel shell)
                shell.Main?.RemoveShade();
        }
    }
}
