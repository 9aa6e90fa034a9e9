/*
 * Code-behind that only runs InitializeComponent to build the tab adapter's markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BrasaRio.Client.Components.Tab
{
    public partial class TabAdapterView
    {
        public TabAdapterView()
        {
            InitializeComponent();
        }

    }
}
