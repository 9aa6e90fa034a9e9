/*
 * Keeps per-tab back/forward navigation history and cached list contents for the tab that is
 * currently shown. CurrentTabItem is the shared state. ChangeTab stores a copy of it into the tab
 * being left and loads the target tab's history. ChangeCurrentItem records a new location and
 * drops any forward entries. Navigate moves back or forward within AllItems and rebuilds BackItems
 * and ForwardItems from that list. UpdateItem, GetItem and GetColumns store and read list items
 * and columns inside the current history, keyed by view id or path, while ChangeTab,
 * ChangeCurrentItem and Navigate write CurrentTabItem back to the matching opened tab's
 * NavigationHistory.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using ModelsView = BrasaRio.Services.Models.View;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
  public class HistoryHelper
  {
    /// <summary>
    /// Resolved on first use through Value, not at construction.
    /// </summary>
    private readonly Lazy<ITabsService> tabsService;

    /// <summary>
    /// Null until ChangeTab or ChangeCurrentItem assigns it; UpdateItem, GetItem, GetColumns,
    /// GetIfTabIsAdmin and Navigate dereference it without a null check, so one of those two must
    /// run first.
    /// </summary>
    public NavigationTabItem CurrentTabItem { get; set; }

    public HistoryHelper(Lazy<ITabsService> tabsService) => this.tabsService = tabsService;

    /// <summary>
    /// Saves the outgoing tab's history as a copy, so later edits to CurrentTabItem do not reach
    /// it, then makes the incoming tab's history current.
    /// </summary>
    public void ChangeTab(Guid tabId, Guid? oldTabId)
    {
      if (oldTabId != null)
      {
        var oldTab = tabsService.Value.OpenedTabs.FirstOrDefault(t => t.TabId == oldTabId.Value);
        if (oldTab != null)
          oldTab.NavigationHistory = Copy(CurrentTabItem);
      }

      var tab = tabsService.Value.OpenedTabs.FirstOrDefault(t => t.TabId == tabId);
      // History that is not already a NavigationTabItem is wrapped in one built from it and the
      // tab id; a tab with no history gets an empty one.
      if (tab != null)
        tab.NavigationHistory = tab.NavigationHistory != null
                                  ? tab.NavigationHistory as NavigationTabItem ??
                                    new NavigationTabItem(tab.NavigationHistory, tab.TabId)
                                  : new NavigationTabItem();

      // If tabId matches no opened tab, CurrentTabItem becomes null.
      CurrentTabItem = tab?.NavigationHistory as NavigationTabItem;
      if (tab != null)
        tab.NavigationHistory = CurrentTabItem;
    }

    /// <summary>
    /// The three lists and two dictionaries are new containers, but they hold the same item, column
    /// and collection references as the source, and CurrentItem is shared.
    /// </summary>
    private NavigationTabItem Copy(NavigationTabItem currentTabItem) =>
      currentTabItem == null
        ? null
        : new NavigationTabItem
        {
          CurrentItem = currentTabItem.CurrentItem,
          BackItems = new ObservableCollection<Services.Models.NavigationHistoryItem>(currentTabItem.BackItems.ToList()),
          ForwardItems =
            new ObservableCollection<Services.Models.NavigationHistoryItem>(currentTabItem.ForwardItems.ToList()),
          AllItems = new ObservableCollection<Services.Models.NavigationHistoryItem>(currentTabItem.AllItems.ToList()),
          HistoryColumns = new Dictionary<string, ObservableCollection<ColumnSortable>>(currentTabItem.HistoryColumns),
          HistoryItems =
            new Dictionary<string, ItemsChangeObservableCollection<ListViewItemElement>>(currentTabItem.HistoryItems)
        };

    /// <summary>
    /// A non-empty view id replaces the path as the key, so a search view and its folder path are
    /// cached separately; items and columns are always written under the same key, overwriting any
    /// earlier entry.
    /// </summary>
    public void UpdateItem(string path, string viewId, ItemsChangeObservableCollection<ListViewItemElement> items,
      ObservableCollection<ColumnSortable> columns)
    {
      if (!string.IsNullOrEmpty(viewId))
        path = viewId;

      if (CurrentTabItem.HistoryItems.ContainsKey(path))
      {
        CurrentTabItem.HistoryItems[path] = items;
        CurrentTabItem.HistoryColumns[path] = columns;
        return;
      }

      CurrentTabItem.HistoryItems.Add(path, items);
      CurrentTabItem.HistoryColumns.Add(path, columns);
    }

    public void UpdateCurrentItem(ItemsChangeObservableCollection<ListViewItemElement> items,
      ObservableCollection<ColumnSortable> columns)
    {
      if (CurrentTabItem?.CurrentItem != null)
        UpdateItem(CurrentTabItem.CurrentItem.Path, CurrentTabItem.CurrentItem.ViewId, items, columns);
    }

    /// <summary>
    /// Records a move to path or a search view as the new current item. Example: AllItems [A,B,C]
    /// with current B at index 1; B and C are removed, leaving [A], so BackItems becomes [A] and
    /// ForwardItems is empty; B's path differs from the new one, so AddCurrentItem puts B back,
    /// giving BackItems [B,A] and AllItems [A,B], and the new item becomes current.
    /// </summary>
    public void ChangeCurrentItem(string path, bool isReadOnly, bool isAdmin, ModelsView searchView)
    {
      var tab = tabsService.Value.OpenedTabs.FirstOrDefault(t => t.TabId == tabsService.Value.ActiveTabId);
      // Builds the history the same way ChangeTab does when no history has been loaded yet.
      if (CurrentTabItem == null && tab != null)
        CurrentTabItem = tab.NavigationHistory != null
                           ? tab.NavigationHistory as NavigationTabItem ??
                             new NavigationTabItem(tab.NavigationHistory, tab.TabId)
                           : new NavigationTabItem();

      if (tab != null)
        tab.NavigationHistory = CurrentTabItem;

      // Flagged as new so that AddCurrentItem below pushes it back into the history.
      if (CurrentTabItem?.CurrentItem != null) { CurrentTabItem.CurrentItem.IsNew = true; }

      var itemsToRemove = new List<Services.Models.NavigationHistoryItem>();

      if (CurrentTabItem != null)
      {
        // Everything from the current item to the end is removed, discarding forward history; the
        // current item itself only returns if the location actually changes.
        int index = CurrentTabItem.AllItems.IndexOf(CurrentTabItem.CurrentItem);
        if (index >= 0)
        {
          for (int i = CurrentTabItem.AllItems.Count - 1; i >= index; i--)
            itemsToRemove.Add(CurrentTabItem.AllItems[i]);

          foreach (var item in itemsToRemove)
            CurrentTabItem.AllItems.Remove(item);

          // After the removal AllItems has exactly index entries, so ForwardItems ends up empty
          // and BackItems holds the remaining entries newest first.
          CurrentTabItem.ForwardItems =
            new ObservableCollection<Services.Models.NavigationHistoryItem>(CurrentTabItem.AllItems.Skip(index + 1)
              .Take(CurrentTabItem.AllItems.Count - index - 1));
          CurrentTabItem.BackItems =
            new ObservableCollection<Services.Models.NavigationHistoryItem>(CurrentTabItem.AllItems.Take(index)
              .Reverse());
        }
      }

      // We are changing folder/search view while browsing 
      if ((CurrentTabItem?.CurrentItem != null && CurrentTabItem.CurrentItem.Path != path) ||
          !string.IsNullOrEmpty(searchView?.Id))
        AddCurrentItem();

      // The new item starts flagged as new, so the next Navigate or ChangeCurrentItem pushes it
      // into AllItems before moving on; its name comes from the active tab.
      var newItem = new Services.Models.NavigationHistoryItem
      {
        Path = path,
        Name = tabsService.Value.ActiveTabName,
        IsAdmin = isAdmin,
        IsReadOnly = isReadOnly,
        SearchView = searchView,
        ViewId = searchView?.Id,
        IsNew = true
      };

      if (CurrentTabItem != null)
        CurrentTabItem.CurrentItem = newItem;
    }

    /// <summary>
    /// Only items still flagged IsNew are added, which keeps an entry already in AllItems from
    /// being appended twice; BackItems gets it at the front because that list is kept newest first.
    /// </summary>
    private void AddCurrentItem()
    {
      if (CurrentTabItem.CurrentItem != null && CurrentTabItem.CurrentItem.IsNew)
      {
        var item = CurrentTabItem.CurrentItem;
        CurrentTabItem.BackItems.Insert(0, item);
        CurrentTabItem.AllItems.Add(item);
      }
    }

    /// <summary>
    /// Throws for a path with no entry, whereas GetColumns returns null.
    /// </summary>
    internal ItemsChangeObservableCollection<ListViewItemElement> GetItem(string path) =>
      CurrentTabItem.HistoryItems[path];

    internal bool GetIfTabIsAdmin() => CurrentTabItem.CurrentItem?.IsAdmin ?? false;

    internal ObservableCollection<ColumnSortable> GetColumns(string path)
    {
      if (CurrentTabItem.HistoryColumns.ContainsKey(path))
      {
        return CurrentTabItem.HistoryColumns[path];
      }

      return null;
    }

    /// <summary>
    /// With a null item, steps one entry from the current position, and at either end the current
    /// item is kept. Example: AllItems [A,B,C] with current C and forward false gives item B at
    /// index 1, ForwardItems [C] and BackItems [A].
    /// </summary>
    public void Navigate(Services.Models.NavigationHistoryItem item, bool forward)
    {
      // Pushes a just-recorded location into AllItems first so that forward can reach it
      // afterwards.
      AddCurrentItem();
      if (item == null)
      {
        int index = CurrentTabItem.AllItems.IndexOf(CurrentTabItem.CurrentItem);
        if (forward && index < CurrentTabItem.AllItems.Count - 1 ||
            !forward && index > 0)
          item = forward ? CurrentTabItem.AllItems[index + 1] : CurrentTabItem.AllItems[index - 1];
        else //coming back from 0 position return the same item
          item = CurrentTabItem.AllItems[index];
      }

      int cureentIndex = CurrentTabItem.AllItems.IndexOf(item);
      // An item not found by reference falls back to the first entry with the same path.
      if (cureentIndex < 0)
        cureentIndex = CurrentTabItem.AllItems.IndexOf(CurrentTabItem.AllItems.FirstOrDefault(i => i.Path == item.Path));
      CurrentTabItem.CurrentItem = CurrentTabItem.AllItems[cureentIndex];
      CurrentTabItem.ForwardItems =
        new ObservableCollection<Services.Models.NavigationHistoryItem>(CurrentTabItem.AllItems.Skip(cureentIndex + 1)
          .Take(CurrentTabItem.AllItems.Count - cureentIndex - 1));
      CurrentTabItem.BackItems =
        new ObservableCollection<Services.Models.NavigationHistoryItem>(CurrentTabItem.AllItems.Take(cureentIndex)
          .Reverse());


      // Cleared so that the next AddCurrentItem call does not append an entry already in the list.
      if (CurrentTabItem.CurrentItem != null) { CurrentTabItem.CurrentItem.IsNew = false; }

      var tab = tabsService.Value.OpenedTabs.FirstOrDefault(t => t.TabId == tabsService.Value.ActiveTabId);
      if (tab != null)
        tab.NavigationHistory = CurrentTabItem;
    }
  }
}
