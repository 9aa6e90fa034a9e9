/*
 * Runs a dialog that collects tag values before a merge and returns them as an UpdateObjectTags
 * through a callback. Initialize must run first. If any requested tag names do not exist, it only
 * shows the missing-tags view. Otherwise it creates Save and Cancel, then loads in the background
 * all tags and the tag values inherited from the document's parent folders, and builds the
 * editable ObjectTagValue list on UpdateTagValuesControl. CanSaveChanges gates Save with
 * required-field checks. SaveChanges diffs the edits against the inherited values and hands the
 * result to OnUpdate, then raises Close.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Models.Version;
using BrasaRio.Services.Abstracts.Tags;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    public class MergeTagsControlViewModel : Base.BaseDialogViewModel
    {
        private readonly ICommandProvider commandProvider;
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly IFoldersService foldersService;
        private readonly ITagsService tagsService;
        private readonly TagValueHelper tagValueHelper;

        /// <summary>
        /// Stored on the child control so that both view models read and write the same tag list.
        /// </summary>
        private List<ITag> AllTags
        {
            get => UpdateTagValuesControl.AllTags;
            set => UpdateTagValuesControl.AllTags = value;
        }

        private MergeTagsValuesParameters mergeTagsValuesParameters;
        private MissingMergeTagsViewModel missingMergeTagsViewModel;
        private bool isMissingTagsVisible;

        public UpdateTagValuesViewModel UpdateTagValuesControl { get; set; }
        public Components.Tab.SpinnerViewModel SpinnerModel { get; set; }

        public ICommand Save { get; set; }
        public ICommand Cancel { get; set; }
        public EventHandler Close;

        public MissingMergeTagsViewModel MissingMergeTagsModel
        {
            get => missingMergeTagsViewModel;
            set
            {
                missingMergeTagsViewModel = value;
                OnNotifyPropertyChanged(nameof(MissingMergeTagsModel));
            }
        }

        public bool IsMissingTagsVisible
        {
            get => isMissingTagsVisible;
            set
            {
                isMissingTagsVisible = value;
                OnNotifyPropertyChanged(nameof(IsMissingTagsVisible));
            }
        }

        /// <summary>
        /// Holds the folder-inherited values captured at load. GetTagsToUpdate compares the edited
        /// tags against them to find removals and changes.
        /// </summary>
        private List<TagValue> initialValues = new List<TagValue>();

        public MergeTagsControlViewModel(ICommandProvider commandProvider, IFileSystemHelper fileSystemHelper,
            IFoldersService foldersService, UpdateTagValuesViewModel updateTagValuesControl,
            ITagsService tagsService, TagValueHelper tagValueHelper, Components.Tab.SpinnerViewModel spinnerModel)
        {
            this.commandProvider = commandProvider;
            this.fileSystemHelper = fileSystemHelper;
            this.foldersService = foldersService;
            this.tagsService = tagsService;
            this.tagValueHelper = tagValueHelper;
            UpdateTagValuesControl = updateTagValuesControl;
            SpinnerModel = spinnerModel;
        }

        /// <summary>
        /// With missing tag names the method returns early, so Save and Cancel stay unset and
        /// nothing is loaded.
        /// </summary>
        public void Initialize(MergeTagsValuesParameters parameters)
        {
            mergeTagsValuesParameters = parameters;
            
            if (parameters.MergeTagsToSet.NotExistingTagNames.Any())
            {
                MissingMergeTagsModel = new MissingMergeTagsViewModel(parameters.MergeTagsToSet.NotExistingTagNames);
                IsMissingTagsVisible = true;
                return;
            }

            // The commands are created after construction, so change notifications are raised for
            // a view that may already be bound.
            Save = commandProvider.CreateRelayCommand(_ => CanSaveChanges(), async _ => await SaveChanges());
            OnNotifyPropertyChanged(nameof(Save));
            Cancel = commandProvider.CreateRelayCommand(_ =>
            {
                // The caller's cancel callback runs before Close, so it sees the dialog still
                // open.
                parameters.OnCancel?.Invoke();
                Close?.Invoke(this, new System.EventArgs());
            });
            OnNotifyPropertyChanged(nameof(Cancel));

            // The child control's spinner shows busy for the load and is reset in finally even
            // when a service call throws.
            Task.Run(async () =>
            {
                UpdateTagValuesControl.SpinnerModel.IsBusy = true;

                try
                {
                    var tags = await tagsService.AllTags();
                    // AllTags has to be set before MappedTags, which resolves ids against it.
                    AllTags = tags;
                    var folderDocumentTags = await LoadFolderTagValues(parameters.Document);
                    initialValues = folderDocumentTags;
                    UpdateTagValuesControl.Tags = MappedTags(parameters.MergeTagsToSet, folderDocumentTags);
                    UpdateTagValuesControl.SetMaxHeight();
                }
                finally
                {
                    UpdateTagValuesControl.SpinnerModel.IsBusy = false;
                }
            });
        }
        /// <summary>
        /// Walks from the document's parent up to the root. The first value seen for an id is kept,
        /// so the nearest folder wins: a parent with X=1 and a grandparent with X=2 yield X=1.
        /// </summary>
        private async Task<List<TagValue>> LoadFolderTagValues(ObjectDescriptor file)
        {
            var allFoldersTags = new Dictionary<string, TagValue>();
            var parentFolder = file.Parent;
            while (parentFolder != null)
            {
                var  folderTags = await foldersService.FolderTagValues(parentFolder);
                foreach (var tag in folderTags)
                {
                    if (!allFoldersTags.ContainsKey(tag.Id))
                    {
                        allFoldersTags.Add(tag.Id, tag);
                    }
                }
                parentFolder = parentFolder.Parent;
            }
            return allFoldersTags.Values.ToList();
        }

        private bool CanSaveChanges()
        {
            // The checks run in order: overall view validity, then required text fields, then
            // required pick lists. The first failure stops the save.
            if (!UpdateTagValuesControl.IsViewValid)
            {
                return false;
            }

            if (UpdateTagValuesControl.Tags.Count > 0)
            {
                // A required text field whose value is null or renders as empty records a "Field"
                // error and blocks saving.
                if (UpdateTagValuesControl.Tags.FirstOrDefault(t =>
                    string.IsNullOrEmpty(t.Value?.ToString()) && t.IsTextField && t.IsRequired) != null)
                {
                    _validationErrors["Field"] =
                        new List<string> { "Field is required" };
                    RaiseErrorsChanged("Field");
                    return false;
                }

                // A required pick list is blocked when nothing is picked or when the picked title
                // matches a possible value whose Allow is false.
                if (UpdateTagValuesControl.Tags.FirstOrDefault(t =>
                    (string.IsNullOrEmpty(t.PickValue?.ToString())
                     || t.PossibleValues.Any(a => a.Title == t.PickValue && a.Allow == false))
                    && t.IsPickList && t.IsRequired) != null)
                {
                    _validationErrors["Field"] =
                        new List<string> { "Field is required" };
                    RaiseErrorsChanged("Field");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// TagIds come first as ordinary entries and MissingTagIds follow with IsAdded set. Ids
        /// that AllTags does not know are dropped, and ids listed in NestedTagIds are never
        /// required.
        /// </summary>
        private ObservableCollection<ObjectTagValue> MappedTags(MasterMergeTags mergeTagsToSet, List<TagValue> folderDocumentTags)
        {
            var objectTagValues = new ObservableCollection<ObjectTagValue>();
            mergeTagsToSet.TagIds.Select(t => AllTags.FirstOrDefault(x => t == x.Descriptor.Id)).Where(x => x!=null).ToList()
                .ForEach(t => objectTagValues.Add(CreateObjectTagValue(folderDocumentTags, t, mergeTagsToSet.NestedTagIds.Contains(t.Descriptor.Id))));
            mergeTagsToSet.MissingTagIds.Select(t => AllTags.FirstOrDefault(x => t == x.Descriptor.Id)).Where(x => x!=null).ToList()
                .ForEach(t => objectTagValues.Add(CreateObjectTagValue(folderDocumentTags, t, mergeTagsToSet.NestedTagIds.Contains(t.Descriptor.Id), true)));
            
            return objectTagValues;
        }

        private ObjectTagValue CreateObjectTagValue(List<TagValue> folderDocumentTags, ITag tag, bool isNested, bool isAdded = false)
        {
            var objectTag = new ObjectTagValue
            {
                Name = tag.Descriptor.Name,
                Namespace = tag.Descriptor.Namespace,
                DisplayName = tag.Descriptor.DisplayName,
                IsPickList = (tag.TypeDefinition?.IsPicklist ?? tag.TypeDefinition.Type ==
                    TagType.Template),
                IsDate = tag.TypeDefinition.Type == TagType.Date,
                IsTextField = !(tag.TypeDefinition.Type == TagType.Date),
                PossibleValues = tagValueHelper.GetPickValues(tag.TypeDefinition.Values),
                IsMultiline = tag.TypeDefinition.IsMultiline,
                DefaultValue = folderDocumentTags?.FirstOrDefault(v => v.Id == tag.Descriptor.Id)?.Value ?? tag.TypeDefinition.DefaultValue,
                Value = folderDocumentTags?.FirstOrDefault(v => v.Id == tag.Descriptor.Id)?.Value ?? tag.TypeDefinition.DefaultValue,
                TagType = tag.TypeDefinition.Type,
                IsAdded = isAdded
            };
            // A tag is required only when it is not nested and has neither a folder value nor a
            // type default. IsNotEmpty follows the default alone.
            objectTag.IsRequired = !isNested && objectTag.DefaultValue == null;
            objectTag.IsNotEmpty = objectTag.DefaultValue == null;

            SetObjectTagValueProperties(objectTag);

            return objectTag;
        }

        private void SetObjectTagValueProperties(ObjectTagValue objectTag)
        {
            // Pick lists clear the date and text flags and show the current value, or the default,
            // as the picked value.
            if (objectTag.IsPickList)
            {
                objectTag.IsDate = false;
                objectTag.IsTextField = false;
                objectTag.PickValue = objectTag.Value ?? objectTag.DefaultValue;
            }
            else
            {
                if (objectTag.IsDate)
                {
                    // A stored date is parsed with the current culture. When there is no value,
                    // the date defaults to the current time.
                    objectTag.DateValue = objectTag.Value != null
                        ? Convert.ToDateTime(objectTag.Value, CultureInfo.CurrentCulture)
                        : DateTime.Now;
                }
            }

            // Every entry starts at a fixed row height of 25.
            objectTag.MultilineHeight = 25;
        }

        private async Task SaveChanges()
        {
            SpinnerModel.IsBusy = true;
            UpdateObjectTags tagsToUpdate = GetTagsToUpdate();
            // The callback receives the update before Close is raised, and the spinner is cleared
            // only after both.
            mergeTagsValuesParameters.OnUpdate(tagsToUpdate);
            Close?.Invoke(this, new EventArgs());
            SpinnerModel.IsBusy = false;
        }

        private UpdateObjectTags GetTagsToUpdate()
        {
            // Ids present in the inherited values but absent from the edited list are sent for
            // removal.
            var tagsToRemove = initialValues?.Where(v => UpdateTagValuesControl.Tags.All(t => t.Id != v.Id))
                .Select(v => v.Id).ToList();
            foreach (var objectTag in UpdateTagValuesControl.Tags)
            {
                // An empty Integer entry is set to null before GetTagValuesToSet, so empty text is
                // not passed on as the value.
                if (string.IsNullOrEmpty(objectTag.Value?.ToString()) &&
                    objectTag.TagType == TagType.Integer)
                {
                    objectTag.Value = null;
                }
            }

            var tagsToSet = tagValueHelper.GetTagValuesToSet(initialValues, UpdateTagValuesControl.Tags).ToList();
            // NewName and OldName both hold the document's current name, so the update carries no
            // rename.
            string newName = fileSystemHelper.DocumentName(mergeTagsValuesParameters.Document.Path.ToString());
            return new UpdateObjectTags
            {
                ObjectToUpdate = mergeTagsValuesParameters.Document,
                NewName = newName,
                OldName = newName,
                RemoveTags = tagsToRemove,
                SetTags = tagsToSet
            };
        }
    }
}
