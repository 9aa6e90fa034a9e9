/*
 * Loads the dialog's XAML layout, then places keyboard focus in the name text box.
 */
namespace BrasaRio.Client.Dialogs
{
    using BrasaRio.Client.Core.Annotations;

    [UsedImplicitly]
    public partial class SaveAsView
    {
        public SaveAsView()
        {
            InitializeComponent();
            NameTextBox.Focus();
        }
    }
}
