using System.Windows.Controls;

namespace BrasaRio.Plugin.BundleExport.SettingsUI
{
    /// <summary>
    /// Interaction logic for BundleExportSettingsView.xaml; expects a BundleExportSettingsViewModel
    /// as its DataContext.
    /// </summary>
    public partial class BundleExportSettingsView : UserControl
    {
        public BundleExportSettingsView()
        {
            this.InitializeComponent();
        }
    }
}
