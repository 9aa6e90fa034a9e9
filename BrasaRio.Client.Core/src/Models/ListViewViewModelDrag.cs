/*
 * A drag payload holding a tab Guid and a collection of selected list elements.
 */
using System;
using System.Collections.ObjectModel;

namespace BrasaRio.Client.Core.Models
{
    public class ListViewViewModelDrag
    {
        public Guid TabId { get; set; }
        public ObservableCollection<ListViewItemElement> SelectedItems { get; set; }
    }
}
