/*
 * Groups the top bar's five child view models (menu, toolbar, search, connection panel and history
 * panel). They are received through the constructor and exposed as read-only properties, so a view
 * can bind to each part separately.
 */
namespace BrasaRio.Client.Core.Concrete.Components.TopBar
{
    public class TopBarViewModel
    {
        public MenuViewModel Menu { get; }
        public ToolbarViewModel Toolbar { get; }
        public SearchViewModel Search { get; }
        public ConnectionPanelViewModel ConnectionPanel { get; }
        public HistoryPanelViewModel HistoryPanel { get; }

        public TopBarViewModel(MenuViewModel menuViewModel, ToolbarViewModel toolbarViewModel
            , SearchViewModel searchViewModel, ConnectionPanelViewModel connectionPanel, HistoryPanelViewModel historyPanel)
        {
            Menu = menuViewModel;
            Toolbar = toolbarViewModel;
            Search = searchViewModel;
            ConnectionPanel = connectionPanel;
            HistoryPanel = historyPanel;
        }
    }
}
