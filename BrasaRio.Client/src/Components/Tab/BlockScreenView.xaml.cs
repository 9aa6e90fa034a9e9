namespace BrasaRio.Client.Components.Tab
{
    /// <summary>
    /// The view of a BlockScreenViewModel: covers its area with its label while the model is busy.
    /// </summary>
    public partial class BlockScreenView
    {
        public BlockScreenView()
        {
            InitializeComponent();
        }
    }
}
