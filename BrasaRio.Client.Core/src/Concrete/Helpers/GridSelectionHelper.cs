/*
 * Moves a list view's selection by a step. The anchor is the last selected row when moving forward
 * and the first when moving back. All selection is cleared and the row the step lands on is
 * selected. A step that leaves the range changes nothing, except that moving back with nothing
 * selected selects the last row.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
	public class GridSelectionHelper
	{
		public void Navigate(int move, ObservableCollection<ListViewItemElement> selectedItems, ItemsChangeObservableCollection<ListViewItemElement> items)
		{
			// Example: a selection at row 3 with move +1 selects row 4. With nothing selected the
			// index is -1, so move +1 selects row 0.
			int selectedIndex = GetSelectedIndex(last: move > 0, selectedItems, items);
			if (selectedIndex + move >= 0 && selectedIndex + move < items.Count)
			{
				ClearSelection(items);
				items[selectedIndex + move].IsSelected = true;
			}
			else if (selectedIndex < 0 && move < 0 && items.Count > 0)
			{
				ClearSelection(items);
				items[items.Count - 1].IsSelected = true;
			}
		}

		/// <summary>
		/// Deselects every element of the collection passed in, which Navigate gives as all items,
		/// working over a copied list.
		/// </summary>
		private void ClearSelection(ObservableCollection<ListViewItemElement> selectedItems)
		{
			List<ListViewItemElement> list = new List<ListViewItemElement>();
			foreach (ListViewItemElement selectedItem in selectedItems)
			{
				list.Add(selectedItem);
			}
			foreach (ListViewItemElement item in list)
			{
				item.IsSelected = false;
			}
		}

		public int GetSelectedIndex(bool last, ObservableCollection<ListViewItemElement> selectedItems, ItemsChangeObservableCollection<ListViewItemElement> items)
		{
			if (selectedItems.Count == 0)
			{
				return -1;
			}
			if (selectedItems.Count == 1)
			{
				return items.IndexOf(selectedItems[0]);
			}
			// With several rows selected, the scan starts from the opposite end. Example: rows 2
			// and 5 of 8 selected gives 5 when last is true and 2 when it is false.
			int selectedIndex = (last ? 0 : (items.Count - 1));
			foreach (ListViewItemElement selectedItem in selectedItems)
			{
				int currentIndex = items.IndexOf(selectedItem);
				if ((currentIndex > selectedIndex && last) || (currentIndex < selectedIndex && !last))
				{
					selectedIndex = currentIndex;
				}
			}
			return selectedIndex;
		}
	}
}
