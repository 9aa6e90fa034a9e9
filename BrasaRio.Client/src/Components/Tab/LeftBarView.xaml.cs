namespace BrasaRio.Client.Components.Tab
{
    public partial class LeftBarView
    {
        /// <summary>
        /// Has no logic of its own beyond loading its XAML.
        /// </summary>
        public LeftBarView()
        {
            InitializeComponent();
        }
    }
}
