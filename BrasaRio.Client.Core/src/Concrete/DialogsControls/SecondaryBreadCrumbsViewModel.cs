/*
 * Builds a breadcrumb trail for an object descriptor. Assigning ListItem walks up its Parent chain
 * and fills PathElements front-first with shortened segment names. The trail starts with a Title
 * entry and then a root entry. Once the counted names reach the length budget, all remaining
 * ancestors collapse into one "..." entry.
 */
using System;
using System.Collections.ObjectModel;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Models;
using ListViewItem = BrasaRio.Client.Core.Models.ListViewItem;

#pragma warning disable 67

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    public class SecondaryBreadCrumbsViewModel : BaseTabViewModel
    {
        public ObservableCollection<ListViewItem> PathElements { get; }
        public int MaxLengthName = 10;
        public int MaxLengthPath = 50;

        private ObjectDescriptor listItem;

        public ObjectDescriptor ListItem 
        { get => listItem; set
            {
                listItem = value;
                CreateBreadcrumb();
            }
        }

        public string Title { get; set; }
        public object IsVisible;
       
        public SecondaryBreadCrumbsViewModel()
        {
            PathElements = new ObservableCollection<ListViewItem>();
           
        }

        private void CreateBreadcrumb()
        {
            // length sums the names already placed. An item is shown while length + MaxLengthName
            // < MaxLengthPath, which with the defaults 10 and 50 means while length is below 40.
            int length = 0;
            bool isDotsAdded = false;
            if(listItem != null)
            {
                PathElements.Clear();
                // A descriptor with no parent skips the loop and yields only this entry, named
                // Root, pointing at its own path.
                ListViewItem root = new ListViewItem {Name = "Root", Path = listItem.Path };
                while (listItem.Parent != null)
                {
                    var item = new ListViewItem {Name = GetName(listItem.Path.ToString()), Path =  listItem.Path};
                    var dotsItem = new ListViewItem() { Name = "..."};
                    if (length + MaxLengthName < MaxLengthPath)
                        PathElements.Insert(0, item);
                    else
                        if (!isDotsAdded)
                        {
                            PathElements.Insert(0, dotsItem);
                            isDotsAdded = true;
                        }
                    listItem = listItem.Parent;
                    // The topmost descriptor becomes the root entry rather than an ordinary crumb.
                    if (listItem.Parent == null)
                    {
                        root = new ListViewItem { Name = GetName(listItem.Path.ToString()), Path = listItem.Path };
                        break;
                    }
                    length += item.Name.Length;
                }
                // Because every entry is inserted at index 0 while walking upward, the final order
                // is Title, root, then down to the starting item.
                PathElements.Insert(0, root);
                PathElements.Insert(0, new ListViewItem {Name = Title});
            }
        }

        private string GetName(string path)
        {
            // Drops one trailing slash, keeps the text after the last slash (or Root if there is
            // none), and cuts names longer than MaxLengthName to MaxLengthName-3 characters plus
            // "...". Example: "/docs/quarterlyreport/" gives "quarterlyreport", cut to
            // "quarter...".
            var pathTrim = path.EndsWith("/") ? path.Substring(0, path.Length - 1) : path;
            var pos = pathTrim.LastIndexOf("/", StringComparison.CurrentCulture);
            pathTrim = pos < 0 ? "Root" : pathTrim.Substring(pos + 1);
            pathTrim = pathTrim.Length > MaxLengthName ? pathTrim.Remove(MaxLengthName-3)+ "..." : pathTrim;
            return pathTrim;
        }
    }
}
