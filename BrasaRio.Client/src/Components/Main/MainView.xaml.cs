using System.Windows;
using System.Windows.Controls;
using BrasaRio.Client.Helpers.DragDropFramework;
using BrasaRio.Client.Helpers.DragDropFrameworkData;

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
            // A tab's header drags it to another place; list rows dropped on a tab offer a move or copy into its folder.
            DragDropHelper.AddDataProvider(Items, new TabControlDataProvider<TabControl, TabItem>("TabItemObject"));
            DragDropHelper.AddDataConsumer(Items, new TabControlDataConsumer<TabControl, TabItem>(new[] { "TabItemObject" }));
            DragDropHelper.AddDataConsumer(Items, new TreeGridItemToTabItem<DataGrid, DataGridRow>(new[] { "PersistentObject" }));
        }
    }
}
