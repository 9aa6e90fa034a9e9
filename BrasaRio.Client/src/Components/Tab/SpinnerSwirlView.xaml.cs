/*
 * Code-behind that only builds the swirl spinner from its markup.
 */
namespace BrasaRio.Client.Components.Tab
{
    public partial class SpinnerSwirlView
    {
        public SpinnerSwirlView()
        {
            InitializeComponent();
        }
    }
}
