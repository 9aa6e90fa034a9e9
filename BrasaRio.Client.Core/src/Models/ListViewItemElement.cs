/*
 * A bindable list or tree entry built either from a path or from a services list item. It carries
 * a tree level, a sort index, children and a spinner model. IsSelected, HighlightAppended,
 * IsCheckedOut, VersionNumber and Tags raise PropertyChanged. IsCheckedOut, VersionNumber and Tags
 * hide base members with new, so code typed as the base class reads and writes the base values and
 * raises no notifications.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Client.Core.Models
{
    public class ListViewItemElement : ListViewItem, INotifyPropertyChanged
    {
        private bool isSelected;
        private bool highlightAppended;

        /// <summary>
        /// Hides the inherited CheckedOutBy member of the same name, so the copying constructor's
        /// assignment lands in this field, not in the base member.
        /// </summary>
        public string CheckedOutBy;

        public SpinnerViewModel SpinnerModel { get; set; }

        public ListViewItemElement()
        {
        }

        /// <summary>
        /// Path wraps the string in a DavPath, and Name is taken as its last segment. SpinnerModel
        /// is not created on this path and stays null.
        /// </summary>
        public ListViewItemElement(string path)
        {
            Path = new DavPath(path);
            Name = GetNameByPath(path);
        }

        /// <summary>
        /// Returns the text after the last slash and ignores one trailing slash. For example,
        /// "/a/b/" and "/a/b" both give "b", and "b" with no slash also gives "b" because
        /// LastIndexOf returns -1.
        /// </summary>
        private string GetNameByPath(string path)
        {
            string slashRemovedPath = path.EndsWith("/") ? path.Substring(0, path.Length - 1) : path;
            int index = slashRemovedPath.LastIndexOf("/", System.StringComparison.CurrentCulture);
            return slashRemovedPath.Substring(index + 1);
        }
        /// <summary>
        /// Copies the display, permission and check-out fields from a services item. Tags ends up
        /// sharing the source item's list instance, and the spinner starts not busy.
        /// </summary>
        public ListViewItemElement(BrasaRio.Services.Models.ListViewItem item)
        {
            Name = item.Name;
            IsAdminFolder = item.IsAdminFolder;
            IsCheckedOut = item.IsCheckedOut;
            IsReadOnly = item.IsReadOnly;
            IsDeletable = item.IsDeletable;
            Path = item.Path;
            Tags = item.Tags;
            BackgroundColor = item.BackgroundColor;
            ForegroundColor = item.ForegroundColor;
            CheckedOutToMe = item.CheckedOutToMe;
            CheckedOutBy = item.CheckedOutBy;
            HasAdminPrivilege = item.HasAdminPrivilege;
            // A non-numeric source version such as "v2" skips the assignment and leaves the
            // inherited VersionNumber untouched.
            if (int.TryParse(item.VersionNumber, out int vn))
            {
                VersionNumber = vn;
            }
            
            SpinnerModel = new SpinnerViewModel { IsBusy = false };
        }

        /// <summary>
        /// Runs the same copy, then stores the given sortedIndex.
        /// </summary>
        public ListViewItemElement(BrasaRio.Services.Models.ListViewItem item, int sortedIndex)
            : this(item)
        {
            SortedIndex = sortedIndex;
        }

        public int Level { get; set; }

        public int SortedIndex { get; set; }

        public bool IsExpanded { get; set; }

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                // Notifies only on an actual change, so re-selecting an already selected item
                // raises nothing.
                if (value != this.isSelected)
                {
                    this.isSelected = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public bool HighlightAppended
        {
            get
            {
                return this.highlightAppended;
            }

            set
            {
                // Unlike IsSelected, notifies on every assignment.
                this.highlightAppended = value;
                this.NotifyPropertyChanged();
            }
        }

        // ReSharper disable once MemberCanBePrivate.Global
        public new bool IsCheckedOut
        {
            get
            {
                return base.IsCheckedOut;
            }

            set
            {
                // Compares with the inherited value, so an unchanged write raises no event.
                if (value != base.IsCheckedOut)
                {
                    base.IsCheckedOut = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        // ReSharper disable once InconsistentNaming
        public new int VersionNumber
        {
            // Parses the inherited string on every read: "3" gives 3, while null, empty or
            // non-numeric text gives 1.
            get
            {
                int vn;
                if (int.TryParse(base.VersionNumber, out vn))
                {
                    return vn;
                }

                return 1;
            }

            set
            {
                // Stores the number as text in the base string, so setting 7 stores "7" and reads
                // back as 7.
                base.VersionNumber = value.ToString();
                this.NotifyPropertyChanged();
            }
        }

        public new List<TagValue> Tags
        {
            get
            {
                return base.Tags;
            }

            set
            {
                // This is a reference comparison. Assigning the same list instance raises nothing,
                // while a different list with equal contents still notifies.
                if (value != base.Tags)
                {
                    base.Tags = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        public bool HasChildren { get; set; }

        public List<ListViewItemElement> Children { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
