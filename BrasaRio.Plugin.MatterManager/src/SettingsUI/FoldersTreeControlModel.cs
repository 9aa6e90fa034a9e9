/*
 * Backs a folder picker tree that starts from a single Contents root. The constructor expands the
 * root, which starts loading its children in the background. The SelectionChange command turns the
 * clicked item into SelectedPath, and a new non-null path then raises SelectionChanged for
 * listeners such as the settings view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using BrasaRio.Pipeline.AddInViews;
using BrasaRio.Pipeline.AddInViews.Models;
using BrasaRio.Plugin.MatterManager.Annotations;

namespace BrasaRio.Plugin.MatterManager.SettingsUI
{
    public class FoldersTreeControlModel : INotifyPropertyChanged
    {
        private readonly NamedDescriptor RootFolder = new NamedDescriptor(path: "/Contents/", name: "Contents", isFolder: true);

        public List<FoldersTreeItem> Items { get; }

        private string selectedPath;

        public string SelectedPath
        {
            get { return this.selectedPath; }
            set
            {
                // Compares case-insensitively and treats two nulls as equal, so selecting the same
                // folder again, or one that differs only in case, raises nothing.
                if (String.Compare(this.selectedPath, value, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    this.selectedPath = value;
                    this.OnPropertyChanged();
                    // Clearing the path to null still notifies bindings but does not raise
                    // SelectionChanged.
                    if (this.selectedPath != null)
                    {
                        this.SelectionChanged?.Invoke(this, null);
                    }
                }
            }
        }

        public ICommand SelectionChange { get; }

        public event EventHandler SelectionChanged;

        public FoldersTreeControlModel(IPluginApi pluginApi)
        {
            var rootItem = new FoldersTreeItem(RootFolder, pluginApi);
            this.Items = new List<FoldersTreeItem> { rootItem };
            // Expanded only after the list is built; setting IsExpanded is what starts loading the
            // root's children.
            rootItem.IsExpanded = true;

            this.SelectionChange = new Command(arg =>
            {
                // An argument that is not a tree item yields a null path.
                var item = arg as FoldersTreeItem;
                this.SelectedPath = item?.Path;
            });
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
