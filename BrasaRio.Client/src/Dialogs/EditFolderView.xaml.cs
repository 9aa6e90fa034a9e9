/*
 * Dialog code-behind that loads its XAML, makes the window resizable without a grip and focuses
 * the folder-name box.
 */
using System.Diagnostics.CodeAnalysis;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs
{
    [UsedImplicitly]
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class EditFolderView : BaseDialogWindow
    {
        public EditFolderView()
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so it overrides any ResizeMode set in the XAML.
            ResizeMode = System.Windows.ResizeMode.CanResize;
            FolderNameTextBox.Focus();
        }

        private void EditFolderView_OnSourceInitialized(object sender, System.EventArgs e)
        {
        }
    }
}
