using System.Windows.Controls;

namespace BrasaRio.Plugin.BundleExport.PanelUI
{
    /// <summary>
    /// Interaction logic for BundleExportPanelView.xaml; expects a BundleExportPanelViewModel as
    /// its DataContext.
    /// </summary>
    public partial class BundleExportPanelView : UserControl
    {
        public BundleExportPanelView()
        {
            this.InitializeComponent();
        }
    }
}
