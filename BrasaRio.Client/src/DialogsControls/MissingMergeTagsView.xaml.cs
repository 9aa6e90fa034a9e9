/*
 * User control code-behind whose constructor only loads its XAML layout.
 */
namespace BrasaRio.Client.DialogsControls
{
    public partial class MissingMergeTagsView
    {
        public MissingMergeTagsView()
        {
            InitializeComponent();
        }
    }
}
