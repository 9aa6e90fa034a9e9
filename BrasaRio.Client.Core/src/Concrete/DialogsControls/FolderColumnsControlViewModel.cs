/*
 * Keeps the list of columns shown for a folder as ColumnView items holding a tag id and a display
 * name. Setting Parameters to a list of tag descriptors appends them to InitialFolderColumns and
 * rebuilds Columns, taking each display name from the tag list in the tags service. The add
 * command opens the add-tags dialog seeded with the current column ids. Its callback adds columns
 * for newly chosen ids and drops columns whose ids were not returned. The remove command deletes
 * one given item from Columns.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    public class FolderColumnsControlViewModel : BaseDialogViewModel
    {
        #region Private fields

        private readonly ITagsService tagsService;

        private object parameters;

        private ObservableCollection<ColumnView> columns;

        #endregion
        #region Public properties

        public ICommand AddColumns { get; }
        public ICommand RemoveColumn { get; set; }

        public ObservableCollection<ColumnView> Columns
        {
            get => columns;
            set
            {
                columns = value;
                OnNotifyPropertyChanged(nameof(Columns));
            }
        }

        public object Parameters
        {
            get => parameters;
            set
            {
                parameters = value;
                // The value must be a List<ITagDescriptor>; any other value reaches LoadColumns as
                // null, which AddRange rejects with ArgumentNullException.
                LoadColumns(value as List<ITagDescriptor>);
                OnNotifyPropertyChanged(nameof(Parameters));
            }
        }

        public List<ITag> AllTags { get; set; }
        public List<ITagDescriptor> InitialFolderColumns { get; set; }
        #endregion
        #region Constructors

        public FolderColumnsControlViewModel(ICommandProvider commandProvider,
            IDialogsService dialogsService, ITagsService tagsService)
        {
            this.tagsService = tagsService;
            
            InitialFolderColumns = new List<ITagDescriptor>();
            Columns = new ObservableCollection<ColumnView>();
            // The dialog gets the current ids as already existing, and it returns the full chosen
            // id list to AddAndRemoveFolderColumns.
            AddColumns = commandProvider.CreateRelayCommand(_ =>
                dialogsService.Open<AddTagsParameters>(Dialog.AddTags, new AddTagsParameters
                {
                    ActionType = AddTagsActionType.AddFolderColumns,
                    ExistingTagIds = Columns.Select(c => c.Id).ToList(),
                    RequiredTagIds = new List<string>(),
                    AddCallback = AddAndRemoveFolderColumns
                }));
            RemoveColumn = commandProvider.CreateRelayCommand(RemoveSelectedColumn);
            // Fills AllTags in the background so the add callback can resolve ids without waiting.
            Task.Run(async () => await LoadAllTags());
        }

        #endregion


        #region Private Methods
        private async Task LoadAllTags()
        {
            AllTags = await tagsService.AllTags();
        }

        private void LoadColumns(List<ITagDescriptor> folderColumns)
        {
            // Appends rather than replaces, so each set of Parameters adds to the descriptors
            // already held.
            InitialFolderColumns.AddRange(folderColumns);
            MapColumns();
        }

        private void MapColumns()
        {
            // Blocks until the tag list arrives, so names are resolved against a fresh list rather
            // than whatever the background load left.
            AllTags = tagsService.AllTags().Result;
            var mappedColumns = new ObservableCollection<ColumnView>();
            InitialFolderColumns.ForEach(c =>
            {
                mappedColumns.Add(new ColumnView
                {
                    Id = c.Id,
                    DisplayName = AllTags?.FirstOrDefault(t =>
                        t.Descriptor.Id == c.Id)?.Descriptor.DisplayName ?? c.Name
                });
            });
            // Assigning a new collection raises one Columns notification instead of one per item.
            Columns = mappedColumns;
        }

        private void RemoveSelectedColumn(object deleteItem)
        {
            // The command parameter must be a ColumnView that is already in Columns.
            Columns.Remove((ColumnView)deleteItem);
        }

        /// <summary>
        /// tagIds is the whole selection, not a delta: with columns {a, b} and tagIds {b, c}, c is
        /// added if AllTags knows it, a is removed and b stays.
        /// </summary>
        private void AddAndRemoveFolderColumns(List<string> tagIds)
        {
            foreach (var tagId in tagIds)
            {
                if (Columns.All(t => t.Id != tagId))
                {
                    // Ids missing from AllTags are skipped silently.
                    var tag = AllTags.FirstOrDefault(t => t.Descriptor.Id == tagId);
                    if (tag != null)
                    {
                        Columns.Add(new ColumnView
                        {
                            Id = tag.Descriptor.Id,
                            DisplayName = AllTags.FirstOrDefault(t => t.Descriptor.Id == tag.Descriptor.Id)?.Descriptor
                                .DisplayName ?? tag.Descriptor.Name
                        });
                        // Added descriptors are also kept in InitialFolderColumns, while removals
                        // below only touch Columns.
                        InitialFolderColumns.Add(tag.Descriptor);
                    }
                }
            }

            // ToList takes a snapshot, so removing items does not alter the sequence being
            // enumerated.
            foreach (var column in Columns.Where(t => !tagIds.Contains(t.Id)).ToList())
            {
                Columns.Remove(column);
            }
        }
        #endregion
    }
}
