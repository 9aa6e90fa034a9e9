/*
 * Code-behind that only builds the bottom bar from its markup.
 */
using System.Windows.Controls;

namespace BrasaRio.Client.Components.Tab
{
    public partial class BottomBarView
    {
        public BottomBarView()
        {
            InitializeComponent();
        }
    }
}
