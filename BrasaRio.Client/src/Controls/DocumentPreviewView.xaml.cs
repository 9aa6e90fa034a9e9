using System.Windows.Controls;

namespace BrasaRio.Client.Controls
{
    /// <summary>
    /// Interaction logic for DocumentPreviewView.xaml
    /// </summary>
    public partial class DocumentPreviewView : UserControl
    {
        /// <summary>
        /// Only loads the layout defined in the XAML.
        /// </summary>
        public DocumentPreviewView()
        {
            InitializeComponent();
        }
    }
}
