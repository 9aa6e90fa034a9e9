/*
 * Backs the shares tab of the left bar. It mirrors the share list held by LeftBarHelper, shows a
 * loading state while that tree reloads, and opens the edit-share dialog for the selected entry.
 * The list is replaced on a SharesLoaded message handled on the dispatcher. It is also read once
 * at construction, so shares loaded before this view model existed still appear.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Helpers.LeftBar;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Shares;
using BrasaRio.Services.Abstracts;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Concrete.Components.Tab.LeftBar
{
  public class SharesTabViewModel : BaseTabViewModel
  {
    private int selectedIndex;
    private ShareListItem selectedItem;
    private List<ShareListItem> shares;
    private bool isLoading;

    /// <summary>
    /// Open Edit Share dialog
    /// </summary>
    public ICommand EditShare { get; set; }

    /// <summary>
    /// Gets or sets current Shares in treeview
    /// </summary>
    public List<ShareListItem> Shares
    {
      get { return shares; }
      set
      {
        shares = value;
        OnNotifyPropertyChanged("Shares");
      }
    }

    /// <summary>
    /// Gets or sets current selected item in treeview
    /// </summary>
    public ShareListItem SelectedItem
    {
      get { return selectedItem; }
      set
      {
        selectedItem = value;
        OnNotifyPropertyChanged("SelectedItem");
      }
    }

    /// <summary>
    /// Gets or sets SelectedIndex
    /// </summary>
    public int SelectedIndex
    {
      get { return this.selectedIndex; }
      set
      {
        this.selectedIndex = value;
        this.OnNotifyPropertyChanged("SelectedIndex");
      }
    }

    public bool IsLoading
    {
      get { return isLoading; }
      set
      {
        isLoading = value;
        OnNotifyPropertyChanged("IsLoading");
      }
    }

    public SharesTabViewModel(ICommandProvider commandProvider, IMessageHub messageHub, IContext contextLogin, IDialogsService dialogService, LeftBarHelper leftBarHelper)
    {
      RegisterForDispose(messageHub.Messages<LeftBarChangeRequest>()
          .Where(e => e.Action == LeftBarAction.SharesLoaded)
          .ObserveOnDispatcher()
          .Subscribe(e =>
          {
            Shares = leftBarHelper.Shares;
            // Selects the first share after a load, or clears the selection when the list is null
            // or empty.
            SelectedItem = Shares?.Count > 0 ? Shares[0] : null;
          }));

      // Reacts only to the shares tree: it clears the list while loading so stale entries
      // disappear, and resets the index to zero when loading ends.
      leftBarHelper.LoadingTree += (sender, args) =>
      {
        if (args.Tree != LeftBarCollection.Shares)
          return;

        IsLoading = args.InProgress;

        if (args.InProgress)
        {
          Shares = null;
        }
        else
        {
          SelectedIndex = 0;
        }
      };

      // Read-only status is captured once here, so later context changes do not affect dialogs
      // opened from this tab.
      var isReadOnly = contextLogin.IsReadOnly;

      EditShare = commandProvider.CreateRelayCommand(e =>
      {
        // Without a selection there is nothing to edit, so the command does nothing.
        if (SelectedItem == null)
          return;

        dialogService.Open(Dialog.EditShare, new EditShareParameters { Share = SelectedItem, CreateNew = false, IsReadOnly = isReadOnly});
      });

      Shares = leftBarHelper.Shares;
    }
  }
}
