/*
 * User control code-behind; the constructor only loads the XAML layout.
 */
namespace BrasaRio.Client.DialogsControls
{
    public partial class MergeTagsControlView
    {
        public MergeTagsControlView()
        {
            InitializeComponent();
        }
    }
}
