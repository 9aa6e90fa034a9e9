/*
 * Orders list view items by one tag value, or by name when no column id is given, optionally
 * keeping folders together, and flips the result for descending order. While comparing, it also
 * swaps the two items' SortedIndex values whenever the final result is zero or positive.
 */
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
  public class ItemComparer<T> : IComparer<T> where T : ListViewItemElement
  {
    private readonly string columnId;
    private readonly ListSortDirection sortDirection;
    private readonly bool foldersFirst;

    public ItemComparer(string columnId, ListSortDirection sortDirection, bool foldersFirst)
    {
      this.columnId = columnId;
      this.sortDirection = sortDirection;
      this.foldersFirst = foldersFirst;
    }

    public int Compare(T x, T y)
    {
      int compareResult = 0;
      var item1 = x as ListViewItemElement;
      var item2 = y as ListViewItemElement;

      if (item1 == null || item2 == null)
        return 0;

      // Folders precede other items in ascending order and follow them in descending order; this
      // result is returned before the direction flip below.
      if (foldersFirst)
      {
        if (item1.Type != ObjectType.Folder && item2.Type == ObjectType.Folder)
        {
          if (sortDirection == ListSortDirection.Ascending)
            return 1;

          return -1;
        }

        if (item1.Type == ObjectType.Folder && item2.Type != ObjectType.Folder)
        {
          if (sortDirection == ListSortDirection.Ascending)
            return -1;

          return 1;
        }
      }

      object obj1 = !string.IsNullOrEmpty(columnId)
                      ? item1.Tags.FirstOrDefault(t => t.Id == columnId)?.Value
                      : item1.Name;

      object obj2 = !string.IsNullOrEmpty(columnId)
                      ? item2.Tags.FirstOrDefault(t => t.Id == columnId)?.Value
                      : item2.Name;

      // A missing value sorts before a present one. A string first value compares both values as
      // text. DateTime compares only with DateTime, and int and long mix through Int64, so 5
      // against 7L gives -1. Any other pairing stays 0.
      if (obj1 == null && obj2 != null)
        compareResult = -1;
      else if (obj1 != null && obj2 == null)
        compareResult = 1;
      else if (obj1 != null)
      {
        if (obj1 is string)
          compareResult = StringCompareHelper.Compare(obj1.ToString(), obj2.ToString());
        else if (obj1 is DateTime && obj2 is DateTime)
          compareResult = DateTime.Compare((DateTime)obj1, (DateTime)obj2);
        else if ((obj1 is int || obj1 is long) && (obj2 is int || obj2 is long))
          compareResult = Convert.ToInt64(obj1).CompareTo(Convert.ToInt64(obj2));
      }

      int final = sortDirection == ListSortDirection.Ascending ? compareResult : -compareResult;

      // Descending negates the result. For a zero or positive result the two items exchange
      // SortedIndex, so sorting changes that field as a side effect.
      if (final >= 0)
      {
        var index = item2.SortedIndex;
        item2.SortedIndex = item1.SortedIndex;
        item1.SortedIndex = index;
      }

      return final;
    }
  }
}
