/*
 * Code-behind for the plugin's settings page user control; it only loads the control's XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrasaRio.Plugin.MatterManager.SettingsUI
{
    /// <summary>
    /// Interaction logic for MatterManagerSettingsView.xaml
    /// </summary>
    public partial class MatterManagerSettingsView : UserControl
    {
        public MatterManagerSettingsView()
        {
            this.InitializeComponent();
        }
    }
}
