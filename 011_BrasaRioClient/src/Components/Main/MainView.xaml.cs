using System.Windows;
using System.Windows.Controls;

namespace BrasaRio.Client.Components.Main
{
    public partial class MainView
    {
        /// <summary>
        /// Caliburn.Micro's naming convention binds the TabControl named Items to a matching Items
        /// property.
        /// </summary>
        public MainView()
        {
            InitializeComponent();
        }
    }
}
