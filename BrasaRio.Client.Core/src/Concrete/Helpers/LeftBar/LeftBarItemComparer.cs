/*
 * Orders left-bar list items by name using StringCompareHelper. When the preference is set,
 * folders go ahead of every other item type.
 */
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Models;
using System.Collections.Generic;
using ListViewItem = BrasaRio.Client.Core.Models.ListViewItem;

namespace BrasaRio.Client.Core.Concrete.Helpers.LeftBar
{
    public class LeftBarItemComparer<T>
        : IComparer<T> where T : ListViewItem
    {
        private readonly bool firstFolders;

        /// <summary>
        /// The folders-first preference is fixed when the comparer is created.
        /// </summary>
        public LeftBarItemComparer(bool firstFoldersPreference)
        {
            this.firstFolders = firstFoldersPreference;
        }

        public int Compare(T x, T y)
        {
            // Since T derives from ListViewItem, these casts fail only on null, and a null
            // argument makes the pair compare as equal.
            var first = x as ListViewItem;
            if (first == null)
            {
                return 0;
            }

            var second = y as ListViewItem;
            if (second == null)
            {
                return 0;
            }

            // With the preference on, folder "Zeta" against document "Alpha" gives -1, so Zeta
            // comes first. With it off, only the names decide.
            if (this.firstFolders)
            {
                // A folder sorts before a non-folder here, so folders end up before other items
                // when the preference is on.
                if (first.Type != ObjectType.Folder && second.Type == ObjectType.Folder)
                {
                    return 1;
                }

                if (first.Type == ObjectType.Folder && second.Type != ObjectType.Folder)
                {
                    return -1;
                }
            }

            // Two folders, or two items that are not folders, are ordered by name.
            return StringCompareHelper.Compare(first.Name, second.Name);
        }
    }
}
