using System.Windows;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs
{
    /// <summary>
    /// Interaction logic for AddPluginView.xaml
    /// </summary>
    [UsedImplicitly]
    public partial class AddPluginView : BaseDialogWindow
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddPluginView"/> class.
        /// </summary>
        public AddPluginView()
        {
            InitializeComponent();
            // Puts keyboard focus in the URL box when the dialog opens.
            UrlTextBox.Focus();
        }
    }
}
