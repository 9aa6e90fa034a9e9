/*
 * Composes one tab out of its child view models and drives the tab's left panel, details panel and
 * shade overlay from TabChangeRequest messages on the hub. The constructor gives the tab a fresh
 * id, passes it to the children through SetTabId, registers the children and subscriptions for
 * disposal, then subscribes four filtered message streams. Left-bar and details messages are
 * matched by TabId, so they affect only this tab, while shade and unshade messages have no TabId
 * filter and reach every tab. Shade requests are counted, so the overlay stays up until each one
 * has been removed.
 */
using System;
using System.Reactive.Linq;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Concrete.Components.Tab
{
    public class TabViewModel : BaseTabViewModel
    {
        private bool showDetails;

        private bool showLeftPanel;

        /// <summary>
        /// Count of shade requests not yet removed; the overlay stays busy while it is above zero,
        /// e.g. two shades then one remove leaves 1 and the overlay up.
        /// </summary>
        private int shadeTabRequestsCounter;

        public LeftBarViewModel LeftBar { get; }

        public DetailsPanelViewModel DetailsPanel { get; }

        public ListViewViewModel ListView { get; }

        public BottomBarViewModel BottomBar { get; }

        public CollapseLeftBarButtonViewModel LeftBarButton { get; }

        public BlockScreenViewModel ShadeScreenModel { get; }

        public bool ShowLeftPanel
        {
            get { return showLeftPanel; }
            set
            {
                showLeftPanel = value;
                OnNotifyPropertyChanged(nameof(ShowLeftPanel));
            }
        }

        public bool ShowDetails
        {
            get { return showDetails; }
            set
            {
                showDetails = value;
                OnNotifyPropertyChanged(nameof(ShowDetails));
            }
        }

        public TabViewModel(IMessageHub messageHub, LeftBarViewModel leftBarViewModel,
            ListViewViewModel listViewViewModel, CollapseLeftBarButtonViewModel leftBarButton,
            DetailsPanelViewModel detailsPanel, BottomBarViewModel bottomBarViewModel,
            BlockScreenViewModel shadeScreenModel)
        {
            // The id must exist before SetTabId and before the message filters below compare
            // against it.
            TabId = Guid.NewGuid();
            ShowLeftPanel = true;

            LeftBar = leftBarViewModel;
            LeftBarButton = leftBarButton;
            ListView = listViewViewModel;
            DetailsPanel = detailsPanel;
            BottomBar = bottomBarViewModel;
            SetTabId();


            RegisterForDispose(LeftBar);
            RegisterForDispose(LeftBarButton);
            RegisterForDispose(ListView);
            RegisterForDispose(DetailsPanel);
            RegisterForDispose(BottomBar);
            RegisterForDispose(LeftBarButton);

            ShadeScreenModel = shadeScreenModel;
            // Starts the shade overlay hidden, matching the zero counter.
            ShadeScreenModel.IsBusy = false;

            var toggleLeftBarSub = messageHub.Messages<TabChangeRequest>()
                .Where(e => e.TabId == TabId && e.Action == TabAction.LeftBarToggled)
                .Subscribe(e =>
                {
                    // Only LeftBarToggled passes the filter above, so in practice this inverts
                    // ShowLeftPanel on each message.
                    ShowLeftPanel = e.Action == TabAction.OpenLeftBarRequested || !ShowLeftPanel;
                });

            RegisterForDispose(toggleLeftBarSub);

            var openDetailsRequested = messageHub.Messages<TabChangeRequest>()
                .Where(e => e.TabId == TabId && (
                                e.Action == TabAction.DetailsToggled ||
                                e.Action == TabAction.OpenDetailsRequested ||
                                e.Action == TabAction.OpenViewDetailsRequested ||
                                e.Action == TabAction.OpenEditDetailsRequested
                            )

                )
                .Subscribe(e =>
                {
                    // Explicit open requests always show details; only DetailsToggled
                    // toggles the current state.
                    ShowDetails = e.Action == TabAction.OpenDetailsRequested ||
                                  e.Action == TabAction.OpenEditDetailsRequested ||
                                  e.Action == TabAction.OpenViewDetailsRequested || !ShowDetails;
                });

            RegisterForDispose(openDetailsRequested);

            var shadeTabRequested = messageHub.Messages<TabChangeRequest>()
                .Where(m => m.Action == TabAction.ShadeTabRequested)
                .Subscribe(e =>
                {
                    // Each shade request raises the count and shows the overlay at once.
                    shadeTabRequestsCounter++;
                    ShadeScreenModel.IsBusy = true;
                });

            RegisterForDispose(shadeTabRequested);

            var shadeTabRemoveRequested = messageHub.Messages<TabChangeRequest>()
                .Where(m => m.Action == TabAction.RemoveShadeTabRequested)
                .Subscribe(e =>
                {
                    shadeTabRequestsCounter--;
                    // Hides the overlay only when the last outstanding shade is removed, e.g.
                    // counter 2 → 1 keeps it busy, 1 → 0 clears it.
                    ShadeScreenModel.IsBusy = shadeTabRequestsCounter > 0;
                });

            RegisterForDispose(shadeTabRemoveRequested);
        }

        /// <summary>
        /// Copies this tab's id into each child, the nested left-bar tabs and the advanced search,
        /// so messages they raise carry the id the filters here match on.
        /// </summary>
        public void SetTabId()
        {
            LeftBar.TabId = TabId;
            LeftBar.BrasaRioTab.TabId = TabId;
            LeftBar.SharesTab.TabId = TabId;
            LeftBar.ViewsTab.TabId = TabId;
            LeftBarButton.TabId = TabId;
            ListView.TabId = TabId;
            ListView.AdvancedSearch.TabId = TabId;
            DetailsPanel.TabId = TabId;
            BottomBar.TabId = TabId;
        }
    }
}
