namespace BrasaRio.Client.Components.Tab
{
    public partial class CollapseLeftBarButtonView
    {
        /// <summary>
        /// Has no logic of its own beyond loading its XAML.
        /// </summary>
        public CollapseLeftBarButtonView()
        {
            InitializeComponent();
        }
    }
}
