namespace BrasaRio.Client.Components.Footer
{
    public partial class FooterView
    {
        /// <summary>
        /// Has no logic of its own beyond loading its XAML.
        /// </summary>
        public FooterView()
        {
            InitializeComponent();
        }
    }
}
