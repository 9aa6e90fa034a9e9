/*
 * Backs a tab's button that collapses or expands the left bar. Its command publishes a
 * LeftBarToggled TabChangeRequest tagged with TabId and flips the bound LeftBarOpened flag, which
 * starts as true.
 */
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;


namespace BrasaRio.Client.Core.Concrete.Components.Tab
{
    public class CollapseLeftBarButtonViewModel : BaseTabViewModel
    {
        private readonly IMessageHub messageHub;
        private bool leftBarOpened;

        public ICommand LeftBarToggle { get; set; }

        public bool LeftBarOpened
        {
            get => leftBarOpened;
            set
            {
                leftBarOpened = value;
                OnNotifyPropertyChanged("LeftBarOpened");
            }
        }

        public CollapseLeftBarButtonViewModel(ITabsService tabsService, IMessageHub messageHub, ICommandProvider commandProvider)
        {
            this.messageHub = messageHub;
            LeftBarOpened = true;

            this.LeftBarToggle = commandProvider.CreateRelayCommand(parameters =>
            {
                // The flag is flipped locally after publishing, whatever receivers do with the
                // request, so it follows only this button's own clicks.
                this.messageHub.Publish<TabChangeRequest>(new TabChangeRequest() { TabId = TabId, Action = TabAction.LeftBarToggled });
                this.LeftBarOpened = !this.LeftBarOpened;
            });
        }
    }
}
