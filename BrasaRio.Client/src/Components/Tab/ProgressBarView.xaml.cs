namespace BrasaRio.Client.Components.Tab
{
    public partial class ProgressBarView
    {
        /// <summary>
        /// Has no logic of its own beyond loading its XAML.
        /// </summary>
        public ProgressBarView()
        {
            InitializeComponent();
        }
    }
}
