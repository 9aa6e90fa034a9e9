/*
 * Code-behind that only loads the UpdateAllDocumentsTagsView XAML. Placement, owner and closing
 * cleanup come from BaseDialogWindow.
 */
using System.Windows;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs
{
    /// <summary>
    /// Interaction logic for UpdateAllDocumentsTagsView.xaml
    /// </summary>
    [UsedImplicitly]    
    public partial class UpdateAllDocumentsTagsView : BaseDialogWindow
    {
        public UpdateAllDocumentsTagsView()
        {
            InitializeComponent();            
        }        
    }
}
