namespace BrasaRio.Client.Components.FolderViewer
{
    public partial class FolderViewerView
    {
        /// <summary>
        /// Has no logic of its own beyond loading its XAML.
        /// </summary>
        public FolderViewerView()
        {
            InitializeComponent();
        }
    }
}
