/*
 * Code-behind that only loads the option-choosing dialog's XAML. Placement, owner and closing
 * cleanup come from BaseDialogWindow.
 */
using BrasaRio.Client.Core.Annotations;
using System.Windows;

namespace BrasaRio.Client.Dialogs
{
    /// <summary>
    /// Interaction logic for ChooseOptionView.xaml.
    /// </summary>
    [UsedImplicitly]    
    public partial class ChooseOptionView : BaseDialogWindow
    {
        public ChooseOptionView()
        {
            InitializeComponent();            
        }
    }
}
