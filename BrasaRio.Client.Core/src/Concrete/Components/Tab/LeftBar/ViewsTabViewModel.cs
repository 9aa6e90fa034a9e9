/*
 * Backs the views tab of the left bar, listing personal and shared saved searches from
 * LeftBarHelper and running the one the user picks. Picking a view loads it from the views service
 * and offers to strip conditions whose tag was deleted. It then scopes the view to the root folder
 * and publishes OpenTabRequested or ShowFolderRequested, depending on the OpenSearchInNewTab
 * preference. ViewsChangeRequest messages for this tab and list reloads reselect the matching view
 * in code. The selectedInCode flag keeps such reselection from reopening the view, and remove and
 * rename are disabled in read-only sessions.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Helpers.LeftBar;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Shares;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Search;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ViewListItem = BrasaRio.Client.Core.Models.ViewListItem;

namespace BrasaRio.Client.Core.Concrete.Components.Tab.LeftBar
{
  public class ViewsTabViewModel : BaseTabViewModel
  {
    private readonly IPreferencesService preferencesService;
    private readonly IViewsService viewsService;
    private readonly ITabsService tabsService;
    private readonly IMessageHub messageHub;
    private readonly IDialogsService dialogService;
    private readonly bool isReadOnly;
    private List<ViewListItem> personalViews;
    private List<ViewListItem> sharedViews;
    private ViewListItem selectedSharedView;
    private ViewListItem selectedPersonalView;
    /// <summary>
    /// Id of the view last opened or requested for this tab; OpenView skips a view with this id,
    /// and list reloads reselect it.
    /// </summary>
    private string selectedViewId;
    private bool openSearchInNewTab;
    /// <summary>
    /// True while code is changing the selection, so an OpenView triggered by that change returns
    /// early instead of running the view again.
    /// </summary>
    private bool selectedInCode;
    private bool isLoading;

    /// <summary>
    /// Remove View from Server
    /// </summary>
    public ICommand RemoveView { get; set; }

    /// <summary>
    /// Rename View
    /// </summary>
    public ICommand RenameView { get; set; }

    /// <summary>
    /// Open Saved Search
    /// </summary>
    public ICommand TreeviewPersonalSelectedItemChanged { get; set; }
    public ICommand TreeviewSharedSelectedItemChanged { get; set; }

    /// <summary>
    /// Gets or sets currentViewItem
    /// </summary>
    public ViewListItem SelectedSharedView
    {
      get { return selectedSharedView; }
      set
      {
        // A view with the same id as the current one is ignored and raises no notification; null
        // always passes and clears the selection.
        if (value == null || value.Id != selectedSharedView?.Id)
        {
          selectedSharedView = value;
          OnNotifyPropertyChanged("SelectedSharedView");
        }
      }
    }

    /// <summary>
    /// Gets or sets currentViewItem Personal
    /// </summary>
    public ViewListItem SelectedPersonalView
    {
      get { return selectedPersonalView; }
      set
      {
        // Comparing ids rather than references means a reloaded list holding an equal view does
        // not re-raise the selection.
        if (value == null || value.Id != selectedPersonalView?.Id)
        {
          selectedPersonalView = value;
          OnNotifyPropertyChanged("SelectedPersonalView");
        }
      }
    }

    /// <summary>
    /// Gets or sets currentViewItem
    /// </summary>
    public List<ViewListItem> PersonalViews
    {
      get { return personalViews; }
      set
      {
        personalViews = value;
        OnNotifyPropertyChanged("PersonalViews");
      }
    }

    /// <summary>
    /// Gets or sets currentViewItem
    /// </summary>
    public List<ViewListItem> SharedViews
    {
      get { return sharedViews; }
      set
      {
        sharedViews = value;
        OnNotifyPropertyChanged("SharedViews");
      }
    }

    /// <summary>
    /// If true open view in new tab
    /// If false display in current tab
    /// </summary>
    public bool OpenSearchInNewTab
    {
      get { return openSearchInNewTab; }
      set
      {
        openSearchInNewTab = value;
        OnNotifyPropertyChanged("OpenSearchInNewTab");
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

    public ViewsTabViewModel(IViewsService viewsService,
        ITabsService tabsService,
        IMessageHub messageHub,
        ICommandProvider commandProvider,
        IPreferencesService preferencesService,
        IContext contextLogin,
        IDialogsService dialogService,
        LeftBarHelper leftBarHelper)
    {
      this.viewsService = viewsService;
      this.tabsService = tabsService;
      this.messageHub = messageHub;
      this.preferencesService = preferencesService;
      this.dialogService = dialogService;

      // Handles only requests addressed to this tab; the id is kept so a later list reload can
      // reselect it.
      RegisterForDispose(messageHub.Messages<ViewsChangeRequest>()
          .Where(e => e.TabId == this.TabId)
          .Subscribe(e =>
          {
            this.selectedViewId = e.ViewId;
            this.SetSelectedView(e.ViewId);
          }));

      RegisterForDispose(
        messageHub.Messages<LeftBarChangeRequest>()
          .Where(e => e.Action == LeftBarAction.ViewsLoaded)
          .ObserveOnDispatcher()
          .Subscribe(e =>
          {
            // The lists are replaced wholesale, so the remembered id is reselected against the new
            // item objects.
            this.PersonalViews = leftBarHelper.PersonalViews;
            this.SharedViews = leftBarHelper.SharedViews;
            this.SetSelectedView(this.selectedViewId);
          }));

      // Reloads preferences when a change is announced, keeping OpenSearchInNewTab current.
      RegisterForDispose(messageHub.Messages<CommonChangeRequest>()
        .Where(m => m.Action == CommonAction.PreferencesChangeRequested)
        .Subscribe(async e =>
        {
          await this.LoadPreferences();
        }));

      // Only the views tree matters here; both lists are cleared while loading and are refilled by
      // the ViewsLoaded message, not by the end of this event.
      leftBarHelper.LoadingTree += (sender, args) =>
      {
        if (args.Tree != LeftBarCollection.Views)
          return;

        this.IsLoading = args.InProgress;

        if (args.InProgress)
        {
          this.PersonalViews = null;
          this.SharedViews = null;
        }
      };

      // The view is opened before the selection is updated, so selectedViewId still holds the
      // previous id when OpenView compares against it.
      this.TreeviewPersonalSelectedItemChanged = commandProvider.CreateRelayCommand(async (object o) =>
      {
        await this.OpenView(o);

        var item = o as ViewListItem;
        // Clears the shared selection, so only one tree shows a selected view.
        this.UpdateSelection(item, shared:false, personal:true);
      });

      this.TreeviewSharedSelectedItemChanged = commandProvider.CreateRelayCommand(async (object o) =>
      {
        await this.OpenView(o);

        var item = o as ViewListItem;
        this.UpdateSelection(item, shared: true, personal: false);
      });

      this.isReadOnly = contextLogin.IsReadOnly;

      // The can-execute predicate uses the read-only flag captured at construction, which keeps
      // both commands disabled for read-only sessions.
      this.RemoveView = commandProvider.CreateRelayCommand(o => !this.isReadOnly, e =>
      {
        // Deletion runs only through the confirmation callback, which receives the command
        // parameter as the object to remove.
        this.dialogService.Open(Dialog.Confirmation, new ConfirmationParameters()
        {
          Title = CoreTerms.ViewsTab_Title_DeleteView,
          Text = CoreTerms.ViewsTab_Message_AreYouSure,
          ConfirmCallback = async () => await this.DeleteView(e)
        });
      });

      this.RenameView = commandProvider.CreateRelayCommand(o => !this.isReadOnly, (o) =>
      {
        this.dialogService.Open(Dialog.RenameView, o);
      });

      // The first preference load runs on the thread pool and is not awaited, so
      // OpenSearchInNewTab can still be false when the constructor returns.
      Task.Run(async () =>
      {
        await this.LoadPreferences();
      });


      // Takes whatever lists the helper already holds, in case loading finished before this view
      // model was created.
      SharedViews = leftBarHelper.SharedViews;
      PersonalViews = leftBarHelper.PersonalViews;
    }

    private async Task LoadPreferences()
    {
      var preferences = await this.preferencesService.Load();
      OpenSearchInNewTab = preferences.OpenSearchInNewTab;
    }

    private async Task DeleteView(object e)
    {
      // IsLoading is reset in finally, so a failed removal does not leave the tab in the loading
      // state.
      IsLoading = true;
      try
      {
        await viewsService.Remove((e as ObjectDescriptor));
        // Publishes a change request for this tab carrying the selected shared view's id, or null
        // when none is selected; the subscription above turns it into a reselect.
        this.messageHub.Publish(new ViewsChangeRequest { TabId = this.TabId, ViewId = SelectedSharedView?.Id });
      }
      finally
      {
        IsLoading = false;
      }
    }

    private async Task OpenView(object param)
    {
      var view = param as ViewListItem;
      // Skips loading when the parameter is not a view, is already the open view, or was selected
      // by code; both this early return and a normal finish clear selectedInCode.
      if (view == null || view.Id == selectedViewId || this.selectedInCode)
      {
        this.selectedInCode = false;
        return;
      }

      var viewItem = await viewsService.Load(view.Path.ToString());

      // look for tag conditions whose tag no longer exists
      var tagsConditions = viewItem.SearchCriteria.Conditions.Where(c =>
              (c is TagSearchCondition)
              && (((TagSearchCondition)c).Tag == null)).ToList(); // find invalid conditions

      // Distinct names keep the message short; for example, two conditions on one deleted tag list
      // that tag's name once.
      var tags = tagsConditions.Select(c => ((TagSearchCondition) c).PropertyName).Distinct().ToList();

      if (tags.Count > 0)
      {
        var removeTag = false;
        var tagsText = string.Join(", ", tags);

        // removeTag is read right after Open returns, so the conditions are removed only if
        // ConfirmCallback has already run by then.
        this.dialogService.Open(Dialog.Confirmation, new ConfirmationParameters()
        {
          Title = CoreTerms.ViewsTab_Title_OpenView,
          Text = string.Format(CoreTerms.ViewsTab_Message_ATag_HasBeenDeleted, tagsText),
          ButtonText = CoreTerms.ViewsTab_Button_RemoveTag,
          ButtonCloseText = CoreTerms.Common_Button_OK,
          ConfirmCallback = () => { removeTag = true; }
        });

        if (removeTag)
        {
          // Drops the same orphaned conditions and saves the view, so the stored search no longer
          // carries them.
          viewItem.SearchCriteria.Conditions.RemoveAll(c =>
            (c is TagSearchCondition)
            && (((TagSearchCondition)c).Tag == null));

          await viewsService.Save(viewItem);
        }
      }

      // Every view is scoped to the root folder, overwriting any scope stored with the search.
      var folder = tabsService.RootFolder;
      viewItem.SearchCriteria.Scope = folder;

      if (this.OpenSearchInNewTab)
      {
        this.messageHub.Publish(new OpenTabRequested
        {
          Path = folder.Path.ToString(),
          IsAdmin = folder.IsAdminFolder,
          Name = string.Format(CoreTerms.ViewsTab_Text_View, viewItem.Name),
          SearchView = viewItem,
          Action = OpenTabAction.RunSearch,
          ViewId = viewItem.Id
        });

        // Reselects the view whose id was stored before this call; the calling command then
        // records the new item through UpdateSelection.
        this.SetSelectedView(this.selectedViewId);
      }
      else
      {
        // Uses Guid.Empty as the tab id when no tab is active.
        this.messageHub.Publish(new ShowFolderRequested
        {
          TabId = tabsService.ActiveTabId ?? Guid.Empty,
          Name = string.Format(CoreTerms.ViewsTab_Text_View, viewItem.Name),
          IsAdmin = tabsService.RootFolder.IsAdminFolder,
          Folder = new ObjectDescriptor {Path = folder.Path},
          SearchView = viewItem,
          ViewId = viewItem.Id,
          Action = OpenTabAction.RunSearch
        });
      }

      this.selectedInCode = false;
    }

    private void SetSelectedView(string viewId)
    {
      // Raised for the whole reselect, so selection-change commands fired by it do not reopen the
      // view.
      this.selectedInCode = true;

      if (!string.IsNullOrEmpty(viewId))
      {
        // find view id and update
        var sharedView = this.SharedViews?.FirstOrDefault(c => c.Id == viewId);
        if (sharedView != null)
        {
          this.SelectedSharedView = sharedView;
        }
        else
        {
          // Shared ids match exactly and personal ids ignore case; when neither list has the id,
          // the personal selection becomes null and the shared one is left as it was.
          var personalView = this.PersonalViews?.FirstOrDefault(c => string.Equals(c.Id, viewId, StringComparison.CurrentCultureIgnoreCase));
          this.SelectedPersonalView = personalView;
        }
      }

      this.selectedInCode = false;
    }

    /// <summary>
    /// A null item changes nothing; otherwise the id is stored and the other tree's selection is
    /// cleared.
    /// </summary>
    private void UpdateSelection(ViewListItem item, bool shared, bool personal)
    {
      if (item != null)
      {
        this.selectedViewId = item.Id;

        this.SelectedSharedView = shared ? item : null;

        this.SelectedPersonalView = personal ? item : null;
      }
    }
  }
}
