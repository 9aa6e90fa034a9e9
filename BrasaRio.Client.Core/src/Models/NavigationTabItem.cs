/*
 * Navigation history for a single tab identified by TabId. It adds two string-keyed dictionaries,
 * one holding listed item collections and the other holding sortable column collections, on top of
 * the inherited back, forward, current and all-items state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public class NavigationTabItem : NavigationHistory
    {       
        public Guid TabId { get; set; }
        
        public Dictionary<string, ItemsChangeObservableCollection<ListViewItemElement>> HistoryItems { get; set; }
        public Dictionary<string, ObservableCollection<ColumnSortable>> HistoryColumns { get; set; }

        public NavigationTabItem()
        {
            // Both dictionaries start empty in either constructor, so the first lookup or add does
            // not meet null.
            HistoryItems = new Dictionary<string, ItemsChangeObservableCollection<ListViewItemElement>>();
            HistoryColumns = new Dictionary<string, ObservableCollection<ColumnSortable>>();
        }

        /// <summary>
        /// Assigns the back, forward, current and all-items values straight from an existing
        /// history without cloning them, then sets the tab id. The item and column dictionaries
        /// still start empty.
        /// </summary>
        public NavigationTabItem(NavigationHistory history, Guid tabId)
        {
            HistoryItems = new Dictionary<string, ItemsChangeObservableCollection<ListViewItemElement>>();
            HistoryColumns = new Dictionary<string, ObservableCollection<ColumnSortable>>();
            BackItems = history.BackItems;
            ForwardItems = history.ForwardItems;
            CurrentItem = history.CurrentItem;
            TabId = tabId;
            AllItems = history.AllItems;
        }
    }
}
