/*
 * Code-behind for a BaseDialogWindow dialog; its constructor loads the XAML layout and does
 * nothing further.
 */
using System.Diagnostics.CodeAnalysis;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs
{
    [UsedImplicitly]
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class UpdateDocumentTagsView : BaseDialogWindow
    {
        public UpdateDocumentTagsView()
        {
            InitializeComponent();
        }
    }
}
