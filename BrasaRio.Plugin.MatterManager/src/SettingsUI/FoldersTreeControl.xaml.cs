/*
 * Code-behind for the folder tree user control; it only loads the control's XAML layout.
 */
using System.Windows.Controls;

namespace BrasaRio.Plugin.MatterManager.SettingsUI
{
    /// <summary>
    /// Interaction logic for FoldersTreeControl.xaml
    /// </summary>
    public partial class FoldersTreeControl : UserControl
    {
        public FoldersTreeControl()
        {
            this.InitializeComponent();
        }
    }
}
