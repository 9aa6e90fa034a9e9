/*
 * Dialog code-behind that loads its XAML, focuses the document-name box and lets the user resize
 * the window with a grip.
 */
using System.Diagnostics.CodeAnalysis;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs
{
    [UsedImplicitly]
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class CreateDocumentView : BaseDialogWindow
    {
        public CreateDocumentView()
        {
            InitializeComponent();
            DocumentNameTextBox.Focus();
            // Set in code after InitializeComponent, so this value replaces any ResizeMode the
            // XAML assigns.
            ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
        }

        private void CreateDocumentView_OnSourceInitialized(object sender, System.EventArgs e)
        {
        }
    }
}
