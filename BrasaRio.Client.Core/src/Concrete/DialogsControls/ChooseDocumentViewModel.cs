/*
 * Drives a document picker that shows a tree as a flat list. DocumentItems holds the visible nodes
 * in display order: expanding a node inserts its children just below it, and collapsing removes
 * its visible descendants. Expansion checks cacheItems first, which is filled up front for the
 * configuration root and otherwise by a node's first server browse, so later expansions reuse that
 * list instead of browsing again. Selecting a document node fills FileName, a shortened SourcePath
 * and SourceName. The browse column descriptors are fetched lazily on the first load and kept.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Annotations;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    public class ChooseDocumentViewModel : BaseDialogViewModel
    {
        private readonly IFoldersService foldersService;
        private readonly IFileSystemHelper fileSystemHelper;

        /// <summary>
        /// Maps a node to the children list loaded for it; LoadChildren reads it before deciding to
        /// browse and adds to it after a browse.
        /// </summary>
        private readonly Dictionary<TreeViewItemElement, List<TreeViewItemElement>> cacheItems;
        /// <summary>
        /// Null until the first LoadChildren call fetches it from the folders service.
        /// </summary>
        private List<ITagDescriptor> currentColumns;
        private string fileName;
        private NamedObjectDescriptor sourceName;
        private string sourcePath;

        public ObservableCollection<TreeViewItemElement> DocumentItems { get; set; }

        public ICommand ChangeCurrentSelection { get; }

        public ICommand ExpandCommand { get; }

        public string FileName
        {
            get => fileName;
            set
            {
                fileName = value;
                OnNotifyPropertyChanged();
            }
        }

        [UsedImplicitly]
        public bool IsValid => !HasErrors;

        public NamedObjectDescriptor SourceName
        {
            get => sourceName;
            set
            {
                sourceName = value;
                OnNotifyPropertyChanged();
            }
        }

        public string SourcePath
        {
            get => sourcePath;
            set
            {
                sourcePath = value;
                OnNotifyPropertyChanged();
            }
        }

        public ChooseDocumentViewModel(IFoldersService foldersService, ICommandProvider commandProvider, IFileSystemHelper fileSystemHelper)
            : base(commandProvider)
        {
            this.foldersService = foldersService;
            this.fileSystemHelper = fileSystemHelper;

            // The two roots are Contents and BrasaRioConfig. BrasaRioConfig's only child,
            // MasterDocuments, is cached up front, so expanding it never browses the server.
            cacheItems = new Dictionary<TreeViewItemElement, List<TreeViewItemElement>>();
            var masterDocuments = new List<TreeViewItemElement>
            {
                new TreeViewItemElement
                {
                    Path = new WebDavClient.Models.DavPath("/BrasaRioConfig/MasterDocuments/"),
                    Name = "MasterDocuments", Level = 1,
                    Children = new List<TreeViewItemElement>()
                }
            };

            var brasaRioConfig = new TreeViewItemElement
            {
                Path = new WebDavClient.Models.DavPath("/BrasaRioConfig/"),
                Name = "BrasaRioConfig",
                HasChildren = true,
                Children = masterDocuments
            };

            DocumentItems = new ObservableCollection<TreeViewItemElement>
            {
                new TreeViewItemElement
                {
                    Path = new WebDavClient.Models.DavPath("/Contents/"),
                    Name = "Contents",
                    HasChildren = true
                },
                brasaRioConfig
            };
            // Registering the config root's children here is what lets its expansion skip the
            // server.
            cacheItems.Add(brasaRioConfig, masterDocuments);

            ChangeCurrentSelection = commandProvider.CreateRelayCommand(ChangeSelection);
            ExpandCommand = commandProvider.CreateRelayCommand(async o => await Expand(o));
        }

        private void ChangeSelection(object param)
        {
            // Only document nodes change the selection; a folder or any other parameter leaves the
            // previous choice in place.
            if (param is TreeViewItemElement el && el.Type == ObjectType.Document)
            {
                FileName = el.Name;
                // SourceName keeps the full element, while SourcePath is only a shortened form of
                // its path for display.
                SourcePath = fileSystemHelper.ShortDisplayPath(el.Path.ToString(), 70, 20);
                SourceName = el;
            }
        }

        private async Task Expand(object param)
        {
            if (param is TreeViewItemElement element)
            {
                // Acts on IsExpanded as it stands when the command runs: false removes the node's
                // visible descendants, true inserts its children.
                if (!element.IsExpanded)
                {
                    RemoveChildren(element);
                }
                else
                {
                    await LoadChildren(element);
                }
            }
        }

        private void RemoveChildren(TreeViewItemElement element)
        {
            // Direct children are found among the visible rows by matching their parent's path.
            // Each child that has children is recursed into first, so deeper rows go too, and then
            // the child itself is removed.
            var items = DocumentItems.Where(item => item.Parent.Path == element.Path).ToList();
            foreach (var item in items)
            {
                if (item.HasChildren)
                {
                    item.Children = new List<TreeViewItemElement>();
                    RemoveChildren(item);
                }
                DocumentItems.Remove(item);
            }

            element.Children = new List<TreeViewItemElement>();
        }

        private async System.Threading.Tasks.Task LoadChildren(TreeViewItemElement element)
        {
            // Fetched once and reused for every later browse.
            if (currentColumns == null)
            {
                currentColumns = await foldersService.NameColumn();
            }

            var childrenItems = new List<TreeViewItemElement>();
            // Children go directly below the parent row. If the parent is not in DocumentItems,
            // nothing is inserted and the parent ends with empty Children and HasChildren false.
            var index = DocumentItems.IndexOf(element);
            if (index >= 0)
            {
                if (cacheItems.ContainsKey(element))
                {
                    childrenItems = cacheItems[element];
                    // Sorted by name before insertion, e.g. cached [B, A] is inserted as A at
                    // index+1 and B at index+2.
                    childrenItems = childrenItems.OrderBy(o => o.Name).ToList();

                    for (var i = 0; i < childrenItems.Count; i++)
                    {
                        var itemElement = childrenItems[i];
                        DocumentItems.Insert(index + 1 + i, itemElement);
                    }

                    // Children still marked expanded are reloaded so their own subtrees reappear
                    // beneath them. Each recursive call looks up that child's current index, so
                    // rows inserted for an earlier sibling do not misplace later ones.
                    foreach (var childrenItem in childrenItems)
                    {
                        if (childrenItem.IsExpanded && childrenItem.HasChildren)
                        {
                            await LoadChildren(childrenItem);
                        }
                    }
                }
                else
                {
                    // No cached list: browse the node's path on the server with the name columns,
                    // ignoring stored preferences.
                    var fsi = await foldersService.Browse(new BrowseCriteria
                    {
                        Path = DocumentItems[index].Path,
                        Columns = currentColumns,
                        IgnorePreference = true
                    });
                    var items = fsi.Items.OrderBy(o => o.Name).ToList();
                    // The sorted list is written back so the insertion loop reads the items in
                    // name order.
                    fsi.Items = items;
                    for (var i = 0; i < fsi.Items.Count; i++)
                    {
                        // Each new row sits one level deeper than its parent.
                        var item = new TreeViewItemElement(fsi.Items[i]) { Level = element.Level + 1 };
                        DocumentItems.Insert(index + 1 + i, item);
                        childrenItems.Add(item);
                    }

                    if (!cacheItems.ContainsKey(element))
                    {
                        cacheItems.Add(element, childrenItems);
                    }
                }
            }

            // Whichever branch ran, Children and HasChildren match what was inserted, so an empty
            // folder stops showing as expandable.
            element.Children = childrenItems;
            element.HasChildren = childrenItems.Count > 0;
        }
    }
}
