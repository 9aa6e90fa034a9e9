/*
 * User control code-behind whose constructor only loads the XAML layout.
 */
namespace BrasaRio.Client.DialogsControls
{
    public partial class ErrorsMergeTagsView
    {
        public ErrorsMergeTagsView()
        {
            InitializeComponent();
        }
    }
}
