/*
 * Dialog code-behind that loads its XAML, then focuses the name box so typing can begin at once.
 */
using System.Diagnostics.CodeAnalysis;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs
{
    [UsedImplicitly]
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class RenameDocumentView : BaseDialogWindow
    {
        public RenameDocumentView()
        {
            InitializeComponent();
            NameTextBox.Focus();
        }
    }
}
