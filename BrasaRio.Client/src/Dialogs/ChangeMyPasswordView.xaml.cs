/*
 * Dialog code-behind that loads its XAML and puts keyboard focus in the current-password text box.
 */
using System.Diagnostics.CodeAnalysis;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs
{
    [UsedImplicitly]
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class ChangeMyPasswordView : BaseDialogWindow
    {
        public ChangeMyPasswordView()
        {
            InitializeComponent();
            // Runs after InitializeComponent because the named text box exists only once the XAML
            // has loaded.
            CurrentPassTextBox.Focus();
        }
    }
}
