using System.Windows.Controls;

namespace BrasaRio.Plugin.MatterManager.PanelUI
{
    /// <summary>
    /// Interaction logic for MatterManagerPanelView.xaml
    /// </summary>
    public partial class MatterManagerPanelView : UserControl
    {
        /// <summary>
        /// Expects a MatterManagerPanelViewModel as its DataContext.
        /// </summary>
        public MatterManagerPanelView()
        {
            this.InitializeComponent();
        }
    }
}
