/*
 * Code-behind that only builds the details panel from its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrasaRio.Client.Components.Tab
{
    public partial class DetailsPanelView
    {
        public DetailsPanelView()
        {
            InitializeComponent();
        }
    }
}
