/*
 * Exposes the toolbar commands from the provider, read once at construction and read again on each
 * CommonChangeRequest whose action is ToolbarChanged.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace BrasaRio.Client.Core.Concrete.Components.TopBar
{
    public class ToolbarViewModel : BaseViewModel
    {
        private List<IBaseToolbarCommand> toolbarCommands;
        public List<IBaseToolbarCommand> ToolbarCommands
        {
            get { return this.toolbarCommands; }
            set
            {
                this.toolbarCommands = value;
                this.OnNotifyPropertyChanged("ToolbarCommands");
            }
        }

        public ToolbarViewModel(IToolbarCommandsProvider commandsProvider, IMessageHub messageHub)
        {
            // listens to messages when the toolbar commands list changes
            messageHub.Messages<CommonChangeRequest>()
                .Where(x => x.Action == CommonAction.ToolbarChanged).Subscribe(x =>
            {
                // Takes the provider's current list rather than anything from the message. The
                // setter's notification makes bindings refresh.
                this.ToolbarCommands = commandsProvider.ToolbarCommands;
            });

            // Fills the list at construction, so commands show before any change message arrives.
            this.ToolbarCommands = commandsProvider.ToolbarCommands;
        }
    }
}
