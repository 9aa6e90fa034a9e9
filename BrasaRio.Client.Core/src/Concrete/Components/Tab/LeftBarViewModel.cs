/*
 * Holds the left bar's three tabs and keeps the selected tab in step with the message hub.
 * Selecting the views or shares tab publishes a request to load that tab's content. Change
 * requests carrying this view model's TabId switch the selected tab. The child tabs and the hub
 * subscription are disposed along with this view model.
 */
using System;
using System.Reactive.Linq;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab.LeftBar;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Client.Core.Concrete.Components.Tab
{
    public class LeftBarViewModel : BaseTabViewModel
    {
        private readonly IMessageHub messageHub;
        /// <summary>
        /// Index of the active tab: 0 is the BrasaRio tab, 1 the views tab and 2 the shares tab, as
        /// mapped in the setter and the subscription.
        /// </summary>
        private int selectedTabIndex;

        public ViewsTabViewModel ViewsTab { get; }
        public BrasaRioTabViewModel BrasaRioTab { get; }
        public SharesTabViewModel SharesTab { get; }
        public bool SharesAllowed { get; }

        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set
            {
                selectedTabIndex = value;
                OnNotifyPropertyChanged(nameof(SelectedTabIndex));
                // Index 0, or any value other than 1 or 2, publishes nothing.
                if (selectedTabIndex == 1)
                    messageHub.Publish(new LeftBarChangeRequest() { Action = LeftBarAction.LoadViews });
                else if (selectedTabIndex == 2)
                    messageHub.Publish(new LeftBarChangeRequest() { Action = LeftBarAction.LoadShares });
            }
        }

        public LeftBarViewModel(ViewsTabViewModel viewsTab,
            BrasaRioTabViewModel brasaRioTab,
            SharesTabViewModel sharesTab,
            IMessageHub messageHub,
            IContext context)
        {
            this.messageHub = messageHub;
            ViewsTab=viewsTab;
            BrasaRioTab=brasaRioTab;
            SharesTab=sharesTab;
            RegisterForDispose(ViewsTab);
            RegisterForDispose(BrasaRioTab);
            RegisterForDispose(SharesTab);

            // Read once at construction, so later changes to the allowed features are not
            // reflected.
            SharesAllowed = context.AllowedFeatures.HasFlag(Features.Shares);

            // Only requests with this view model's TabId are handled, so left bars belonging to
            // other tabs ignore them. Actions other than the two activations are ignored here.
            var subscription = messageHub.Messages<LeftBarChangeRequest>().Where(a=>a.TabId== TabId)
                .Subscribe(e =>
                {
                    if (e.Action == LeftBarAction.BrasaRioTabActivate)
                        SelectedTabIndex = 0;
                    else if (e.Action == LeftBarAction.ViewsTabActivate)
                        SelectedTabIndex = 1;
                });
            // Registering the subscription ends it when this view model is disposed.
            RegisterForDispose(subscription);
        }
    }
}
