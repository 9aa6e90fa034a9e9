/*
 * Represents one folder node in a lazily loaded tree. Expanding a node for the first time loads
 * its folder children from the host on a thread pool task. Each loaded child gets a single empty
 * placeholder child, so the tree can show an expander before that child's real children are
 * fetched. A change notification for Children tells the tree to redraw the node once loading ends.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using BrasaRio.Pipeline.AddInViews;
using BrasaRio.Pipeline.AddInViews.Models;
using BrasaRio.Plugin.MatterManager.Annotations;

namespace BrasaRio.Plugin.MatterManager.SettingsUI
{
    public class FoldersTreeItem : INotifyPropertyChanged
    {
        private readonly IPluginApi pluginApi;
        private bool isChildrenLoaded;
        private bool isSelected;
        private bool isExpanded;

        public NamedDescriptor Descriptor { get; }

        public string Name => this.Descriptor?.Name;

        public string Path => this.Descriptor?.Path;

        public List<FoldersTreeItem> Children { get; private set; }

        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                this.isSelected = value;
                this.OnPropertyChanged();
            }
        }

        public bool IsExpanded
        {
            get { return this.isExpanded; }
            set
            {
                this.isExpanded = value;
                OnPropertyChanged();
                if (this.isExpanded && !this.isChildrenLoaded)
                {
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        this.LoadChildren();
                    });
                }
            }
        }

        /// <summary>
        /// Used for the placeholder child; its Descriptor is null, so Name and Path read as null.
        /// </summary>
        public FoldersTreeItem()
        {
        }

        public FoldersTreeItem(NamedDescriptor descriptor, IPluginApi pluginApi)
        {
            this.pluginApi = pluginApi;
            this.Descriptor = descriptor;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void CreateChildrenStub()
        {
            this.Children = new List<FoldersTreeItem> { new FoldersTreeItem() };
        }

        private void LoadChildren()
        {
            var children = this.pluginApi.GetChildren(this.Descriptor);

            // A null result gives an empty list. Otherwise null entries and non-folders are
            // dropped and the rest are sorted by name, so files never appear in the tree.
            this.Children = children == null
                ? new List<FoldersTreeItem>()
                : children.Where(x => x?.IsFolder == true)
                    .OrderBy(x => x.Name)
                    .Select(x => new FoldersTreeItem(x, this.pluginApi))
                    .ToList();

            this.Children.ForEach(x => x.CreateChildrenStub());
            // Set only after Children is filled, so later expansions reuse the loaded list instead
            // of asking the host again.
            this.isChildrenLoaded = true;
            this.OnPropertyChanged(nameof(this.Children));
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
