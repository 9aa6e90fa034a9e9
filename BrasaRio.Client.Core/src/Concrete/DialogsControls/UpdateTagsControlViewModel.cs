/*
 * Drives a dialog that edits tag values on one or more documents or folders, or on new files and
 * items created from a master. Initialize reads UpdateTagsParameters, sets the display flags, and
 * builds the Cancel and Save commands. It then loads tag definitions and values in the background
 * into two lists: one for the selected objects and one for all objects. The ApplyToAll flag
 * decides which list the child UpdateTagValuesControl shows and edits. On save, the current list
 * is compared with the initial values to build remove and set lists. These are written through the
 * version service for a document update, or handed to the caller's OnUpdate callback for every
 * other action.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Annotations;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Models.Version;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    /// <summary>
    /// Relies on the base dialog for property notification, HelpLink, disposal of subscriptions and
    /// the _validationErrors store used by Validate.
    /// </summary>
    public class UpdateTagsControlViewModel : BaseDialogViewModel
    {
        /// <summary>
        /// The child editor whose Tags collection is the list the user sees, the list Validate
        /// checks and the list GetTagsToUpdate compares with _initialValues.
        /// </summary>
        public UpdateTagValuesViewModel UpdateTagValuesControl { get; set; }

        private const string HelpNamespace = "UpdateDocumentTags";

        private readonly IFileSystemHelper _fileSystemHelper;
        private readonly TagValueHelper    _TagValueHelper;

        private readonly IDocumentsService _documentsService;
        private readonly IFoldersService   _foldersService;
        private readonly ITagsService      _tagsService;
        private readonly IVersionService   _versionService;

        private readonly ICommandProvider _commandProvider;

        private readonly ProgressHelper _progressHelper;

        private readonly Lazy<ITabsService> _tabsService;

        private readonly IMessageHub _messageHub;

        /// <summary>
        /// Raised after Cancel, after a document update has been saved and after the result has
        /// been passed to OnUpdate, so the owner can close the dialog.
        /// </summary>
        public EventHandler Close;

        private List<ObjectDescriptor> _documentsToUpdate;
        /// <summary>
        /// Baseline for the selected objects, set by LoadTagValues. A tag is sent for removal when
        /// its id is in this baseline but missing from the edited list.
        /// </summary>
        private List<TagValue>         _initialValues      = new List<TagValue>();
        /// <summary>
        /// Collects values from the parameters' TagValues whose tags were taken out of the shown
        /// list by MappedTags. They are sent as set tags on every save.
        /// </summary>
        private readonly List<TagValue> _alredayAssignedTags = new List<TagValue>();
        
        /// <summary>
        /// Stores nothing itself and reads and writes the child control's AllTags. Both MappedTags
        /// overloads and CreateObjectTagValue look tags up here, so it must be loaded before them.
        /// </summary>
        private List<ITag> AllTags
        {
            get { return UpdateTagValuesControl.AllTags; }
            set { UpdateTagValuesControl.AllTags = value; }
        }

        private UpdateTagsParameters _parameters;

        /// <summary>
        /// Name shown when the dialog opened, sent as OldName beside NewName. It stays null for new
        /// files, because SetChangingDocument does not set it there.
        /// </summary>
        private string _oldName;
        /// <summary>
        /// List for the selected objects only, rebuilt by each LoadTagValues call.
        /// </summary>
        private ObservableCollection<ObjectTagValue> _documentTags;
        /// <summary>
        /// List for all objects in the parameters' AllDocuments, used while ApplyToAll is on.
        /// </summary>
        private ObservableCollection<ObjectTagValue> _applyToAllTags;
        private string _saveButtonTitle;
        private bool _creatingFromMaster;
        private bool _creatingOrAdd;
        private bool _isNewAdd;
        private bool _newFiles;
        private bool _displayApplyToAll;
        private bool _applyToAll;
        private string _applyToAllText;
        private bool _displayCancelButton;

        public string SaveButtonTitle
        {
            get { return _saveButtonTitle; }
            set
            {
                _saveButtonTitle = value;
                OnNotifyPropertyChanged("SaveButtonTitle");
            }
        }

        public bool CreatingFromMaster
        {
            get { return _creatingFromMaster; }
            set
            {
                _creatingFromMaster = value; 
                OnNotifyPropertyChanged("CreatingFromMaster");
            }
        }

        public bool CreatingOrAdd
        {
            get { return _creatingOrAdd; }
            set
            {
                _creatingOrAdd = value; 
                OnNotifyPropertyChanged("CreatingOrAdd");
            }
        }

        public bool IsNewAdd
        {
            get { return _isNewAdd; }
            set
            {
                _isNewAdd = value; 
                OnNotifyPropertyChanged("IsNewAdd");
            }
        }

        public bool NewFiles
        {
            get { return _newFiles; }
            set
            {
                _newFiles = value;
                OnNotifyPropertyChanged("NewFiles");
            }
        }

        public bool DisplayApplyToAll
        {
            get { return _displayApplyToAll; }
            set
            {
                _displayApplyToAll = value;
                OnNotifyPropertyChanged("DisplayApplyToAll");
            }
        }

        [UsedImplicitly]
        public bool ApplyToAll
        {
            get { return _applyToAll; }
            set
            {
                _applyToAll = value;
                // The child's Tags is swapped before the property change is raised, so bindings
                // that react to ApplyToAll already see the matching list.
                SetActualTagList();
                OnNotifyPropertyChanged("ApplyToAll");
            }
        }

        [UsedImplicitly]
        public string ApplyToAllText
        {
            get { return _applyToAllText; }
            set
            {
                _applyToAllText = value;
                OnNotifyPropertyChanged("ApplyToAllText");
            }
        }

        public bool DisplayCancelButton
        {
            get { return _displayCancelButton; }
            set
            {
                _displayCancelButton = value;
                OnNotifyPropertyChanged("DisplayCancelButton");
            }
        }
        
        private ICommand _cancel;

        public ICommand Cancel
        {
            get { return _cancel; }
            set
            {
                _cancel = value;
                OnNotifyPropertyChanged("Cancel");
            }
        }

        private ICommand _save;

        public ICommand Save
        {
            get { return _save; }
            set
            {
                _save = value;
                OnNotifyPropertyChanged("Save");
            }
        }

        private string _changingDocument;

        public string ChangingDocument
        {
            get { return _changingDocument; }
            set
            {
                _changingDocument = value; 
                OnNotifyPropertyChanged("ChangingDocument");
            }
        }

        public SpinnerViewModel SpinnerModel { get; set; }
        public BlockScreenViewModel BlockScreenModel { get; set; }

        public ActionAfterCreateDocumentType ActionAfterCreate { get; set; }

        public UpdateTagsControlViewModel(
            IFileSystemHelper fileSystemHelper,
            ICommandProvider commandProvider, 
            SpinnerViewModel spinnerModel,
            BlockScreenViewModel blockScreenModel,
            IDocumentsService documentsService,
            IFoldersService foldersService,
            ITagsService tagsService,
            IVersionService versionService,
            IMessageHub messageHub,
            ProgressHelper progressHelper,
            Lazy<ITabsService> tabsService,
            TagValueHelper tagValueHelper,
            UpdateTagValuesViewModel updateTagValuesControl, 
            HelpHelper helpHelper
            )
        {
            _fileSystemHelper = fileSystemHelper;
            _commandProvider = commandProvider;
            _documentsService = documentsService;
            _foldersService = foldersService;
            _tagsService = tagsService;
            _versionService = versionService;
            _messageHub = messageHub;
            _tabsService = tabsService;
            _TagValueHelper = tagValueHelper;
            _progressHelper = progressHelper;

            _documentTags   = new ObservableCollection<ObjectTagValue>();
            _applyToAllTags = new ObservableCollection<ObjectTagValue>();

            UpdateTagValuesControl = updateTagValuesControl;
            // Tells the child editor that tags added through it are document tags.
            UpdateTagValuesControl.AddActionType = AddTagsActionType.AddDocumentTags;

            // The child and this dialog share one spinner instance, so busy changes made through
            // either reference show in the same spinner.
            UpdateTagValuesControl.SpinnerModel = spinnerModel;
            SpinnerModel = spinnerModel;
            BlockScreenModel = blockScreenModel;

            SpinnerModel.IsBusy = false;
            BlockScreenModel.IsBusy = false;
            // Default action after creation; the caller can change it through the public setter
            // before saving.
            ActionAfterCreate = ActionAfterCreateDocumentType.View;

            HelpLink = helpHelper.GetHelpLink(HelpNamespace);
        }

        public void Initialize(UpdateTagsParameters updateParameters)
        {
            _parameters = updateParameters;

            _documentsToUpdate = _parameters.Documents;
            // A new add counts only for exactly one document; with two documents IsNewAdd stays
            // false even when the parameters ask for it.
            IsNewAdd = _parameters.IsNewAdd && _parameters.Documents.Count == 1;
            DisplayApplyToAll = _parameters.DisplayApplyToAll;

            // CreatingOrAdd and NewFiles both fold in IsNewAdd, so a single new add is treated as
            // new files when folder tags are loaded.
            CreatingOrAdd = IsNewAdd || _parameters.UpdateTagsAction == UpdateTagsActionType.CreateFromMaster;
            CreatingFromMaster = _parameters.UpdateTagsAction == UpdateTagsActionType.CreateFromMaster;
            NewFiles = _parameters.UpdateTagsAction == UpdateTagsActionType.NewFiles || IsNewAdd;

            if (DisplayApplyToAll)
            {
                // The localized text takes the number of files as its placeholder argument.
                ApplyToAllText = string.Format(CoreTerms.UpdateDocumentTags_ApplyToAll, _parameters.ApplyToFilesNumber);
            }
            DisplayCancelButton = !_parameters.HideCancelButton;

            // The caller's OnCancel runs before Close, so the caller can react while the dialog
            // still exists.
            Cancel = _commandProvider.CreateRelayCommand(p =>
            {
                _parameters.OnCancel?.Invoke();
                Close?.Invoke(this, new EventArgs());
            });

            // CanSaveChanges runs Validate, so the Save button stays disabled while any required
            // tag is empty or holds a disallowed pick value.
            Save = _commandProvider.CreateRelayCommand(o => CanSaveChanges(), 
                async p => await UpdateTags());
            

            SetTitles(_parameters);

            SetChangingDocument(_parameters.UpdateTagsAction);

            // The loads run in this order because MappedTags needs AllTags before any values are
            // mapped. The selected objects' list is built before the all-objects list, and the
            // busy flags are cleared in finally even if a load fails.
            Task.Run(async () =>
            {
                UpdateTagValuesControl.SpinnerModel.IsBusy = true;
                BlockScreenModel.IsBusy = true;

                try
                {
                    await LoadAllTags();
                    await LoadTagValues(_parameters.Documents);
                    await LoadAllTagValuesAsync(_parameters.AllDocuments);
                }
                finally
                {
                    UpdateTagValuesControl.SpinnerModel.IsBusy = false;
                    BlockScreenModel.IsBusy = false;
                }
            });

            // When a tag group changes elsewhere, the definitions and the selected objects' list
            // are reloaded. The all-objects list is not reloaded here.
            var commonChangeMessage = _messageHub.Messages<CommonChangeRequest>()
                .Where(m => m.Action == CommonAction.TagGroupChangeRequested)
                .Subscribe(async e =>
                {
                    await LoadAllTags();
                    await LoadTagValues(_parameters.Documents);    
                });

            // The subscription is disposed with the dialog, so no reload is triggered after it
            // closes.
            RegisterForDispose(commonChangeMessage);
        }

        private void SetActualTagList()
        {
            // Only the collection reference changes; edits made in one list are not copied into
            // the other.
            if (_applyToAll)
            {
                UpdateTagValuesControl.Tags = _applyToAllTags;
            }
            else
            {
                UpdateTagValuesControl.Tags = _documentTags;    
            }
        }

        private async Task UpdateTags()
        {
            SpinnerModel.IsBusy = true;
            BlockScreenModel.IsBusy = true;

            // The busy flags are reset in finally, so an exception from saving or OnUpdate does
            // not leave the dialog blocked.
            try
            {
                // Only UpdateDocument writes the tags here. CheckingIn, NewFiles, CreateFromMaster
                // and any other action pass the result to the caller, which decides what to do
                // with it.
                switch (_parameters.UpdateTagsAction)
                {
                    case UpdateTagsActionType.UpdateDocument:
                        await UpdateDocumentTags();
                        break;
                    default:
                        var actionUpdateTags = new ActionUpdateTags
                        {
                            UpdateObjectTags = GetTagsToUpdate(),
                        };

                        // ActionAfterCreate is copied at save time, so a value set after
                        // Initialize still reaches the caller.
                        actionUpdateTags.ActionAfterCreate = ActionAfterCreate;
                    
                        // ApplyToAll is passed along so the caller knows whether the tags target
                        // all objects or only the selected ones.
                        _parameters.OnUpdate(actionUpdateTags, ApplyToAll);

                        Close?.Invoke(this, new EventArgs());
                        break;
                }
            }
            finally
            {
                SpinnerModel.IsBusy = false;
                BlockScreenModel.IsBusy = false;
            }
        }

        private void SetTitles(UpdateTagsParameters updateParameters)
        {
            // Any action not listed here keeps the previous button title, which is null on a fresh
            // dialog.
            switch (updateParameters.UpdateTagsAction)
            {
                case UpdateTagsActionType.UpdateDocument:
                    SaveButtonTitle = CoreTerms.Common_Button_Save;
                    break;
                case UpdateTagsActionType.CheckingIn:
                case UpdateTagsActionType.NewFiles:
                    SaveButtonTitle = CoreTerms.Common_Button_OK;
                    break;
                case UpdateTagsActionType.CreateFromMaster:
                    SaveButtonTitle = CoreTerms.Common_Button_Create;
                    break;
            }
        }

        private void SetChangingDocument(UpdateTagsActionType actionType)
        {
            if (actionType == UpdateTagsActionType.NewFiles)
            {
                ChangingDocument = CoreTerms.UpdateDocumentTags_Text_NewFiles;
            }
            else
            {
                // With one object its file or folder name is shown, and with more a count text.
                // For example, three objects give the count format filled with 3.
                ChangingDocument = _documentsToUpdate.Count == 1 ? GetObjectName(): string.Format(CoreTerms.UpdateDocumentTags_Text_CountItems, _documentsToUpdate.Count);
                _oldName = ChangingDocument;
            }
        }

        private string GetObjectName()
        {
            // Any object type other than Document is named as a folder.
            return _documentsToUpdate[0].Type != ObjectType.Document
                ? _fileSystemHelper.FolderName(_documentsToUpdate[0].Path.ToString())
                : _fileSystemHelper.DocumentName(_documentsToUpdate[0].Path.ToString());
        }

        private async Task LoadAllTags()
        {
            // Fetched once per load, and again on each tag group change message.
            AllTags = await _tagsService.AllTags();
            UpdateTagValuesControl.AllTags = AllTags;
        }

        private async Task LoadAllTagValuesAsync(List<ObjectDescriptor> documents)
        {
            // A null list leaves an empty all-objects list, and nothing is fetched.
            if (documents != null)
            {
                var folderDocumentTags = new List<ObjectTag>();
                List<PickListValue> templatesNames;
                if (!NewFiles)
                {
                    // Folder tag definitions are used only when every object shares one parent
                    // path. Objects from two different folders get no folder tags, only their own
                    // values and the comment tag.
                    if (documents.Count == 1 || documents.Select(d => d.Parent.Path).Distinct().Count() == 1)
                    {
                        folderDocumentTags = _parameters.FolderDocumentTags ?? await _foldersService.DocumentTags(documents[0].Parent);
                    }
                }
                // special case for new documents - we need get
                // the first available document from the current folder 
                // and copy IsRequired tags to the current documents
                if(NewFiles)
                {
                    if (documents.Count == 1 || documents.Select(d => d.Parent.Path).Distinct().Count() == 1)
                    {
                        folderDocumentTags = _parameters.FolderDocumentTags?.Where( t => t.IsRequired).ToList() 
                            ?? (await _foldersService.DocumentTags(documents[0].Parent)).Where(t => t.IsRequired).ToList();
                    }
                }

                // Unlike LoadTagValues, this merges the values of every object, even for new files
                // or creation from a master.
                List<TagValue> documentTagValues = await LoadDocumentTagValuesAsync(documents);

                // Templates are fetched only when there is some tag to map, which avoids a service
                // call for an empty list.
                if (folderDocumentTags?.Any() == true || documentTagValues?.Any() == true)
                    templatesNames = await GetTemplatePossibleValues();
                else
                    templatesNames = new List<PickListValue>();

                // The same three steps as in LoadTagValues: map folder and document tags, read
                // folder values up the parent chain, and build the merge tags from them.
                var tags = MappedTags(folderDocumentTags, documentTagValues, templatesNames);
                var mergedTags = await LoadFolderTagValues(documents);
                var mergedObjectTags = MappedTags(_parameters.MergeTagsToSet ?? new MasterMergeTags(), mergedTags);

                // Merge tags not already in the list are put at the front, ahead of the other
                // tags that are not folder tags; each insert at 0 reverses their relative order.
                foreach (var tag in mergedObjectTags.Where(t => !tags.Contains(t)))
                {
                    tags.Insert(0, tag);
                }

                // Reordering puts the folder tags first, in folder order; the merge tags, the
                // comment and any other tag follow them.
                var reorderedTags = ReorderTagsAccordingTo(folderDocumentTags,tags);

                // A new collection is assigned, so a child already showing the old all-objects
                // list keeps that old instance until SetActualTagList runs again.
                _applyToAllTags = new ObservableCollection<ObjectTagValue>(reorderedTags);
            }
            else
            {
                _applyToAllTags = new ObservableCollection<ObjectTagValue>();
            }
        }
        
        private async Task<List<TagValue>> LoadDocumentTagValuesAsync(List<ObjectDescriptor> documents)
        {
            var result = new List<TagValue>();
            
            // A null or empty list gives an empty result without calling the service.
            if (documents?.Count > 0)
            {
                // Values supplied in the parameters are used in place of the service call, keyed
                // by object.
                var allDocumentTags = _parameters.DocumentsTagValues ?? await _documentsService.DocumentsTagValues(documents);

                foreach (var tags in allDocumentTags.Values)
                {
                    foreach (var tag in tags)
                    {
                        // The first value seen for each tag id wins. For example, x=1 on the first
                        // object and x=2 on the second gives x=1.
                        if (result.Find(t => t.Id == tag.Id) == null)
                        {
                            result.Add(tag);
                        }
                    }
                }
            }

            return result; 
        }

        private async Task LoadTagValues(List<ObjectDescriptor> documents)
        {
            // Stays an empty list unless all documents share one parent.
            var folderDocumentTags = new List<ObjectTag>();
            if (!NewFiles)
            {
                if (documents.Count == 1 || documents.Select(d=>d.Parent.Path).Distinct().Count()==1)
                {
                   folderDocumentTags = _parameters.FolderDocumentTags ?? await _foldersService.DocumentTags(documents[0].Parent);
                }
            }
            if (NewFiles)
            {
                // For new files only the required folder tags are kept, so optional folder tags
                // are not pre-filled on them.
                if (documents.Count == 1 || documents.Select(d=>d.Parent.Path).Distinct().Count()==1)
                {
                    folderDocumentTags = _parameters.FolderDocumentTags?.Where(t => t.IsRequired).ToList() 
                        ?? (await _foldersService.DocumentTags(documents[0].Parent)).Where(t => t.IsRequired).ToList();
                }
            }

            List<TagValue> documentTagValues;
            // The document's own values are read only for a single existing object. Multiple
            // objects, creation from a master and new files all start with no document values.
            if (documents.Count == 1 && !CreatingFromMaster && !NewFiles)
            {
                documentTagValues = _parameters.DocumentsTagValues != null 
                    ? _parameters.DocumentsTagValues[documents[0]]
                    : await _documentsService.DocumentTagValues(documents[0]);
            }
            else
            {
                documentTagValues = new List<TagValue>(); 
            }
            
            // This assignment is replaced below by the folder values, and those are then overlaid
            // by the document's own values that the list shows, so removal and change detection
            // compare against the values the list starts with.
            _initialValues = documentTagValues;

            List<PickListValue> templatesNames;
            if (folderDocumentTags?.Any() == true || documentTagValues?.Any() == true)
                templatesNames = await GetTemplatePossibleValues();
            else
                templatesNames = new List<PickListValue>();

            var tags = MappedTags(folderDocumentTags, documentTagValues, templatesNames);

            // The same folder values feed both the merge tags and the baseline below.
            var mergedTags = await LoadFolderTagValues(documents);
            _initialValues = mergedTags;
            var mergedObjectTags = MappedTags(_parameters.MergeTagsToSet ?? new MasterMergeTags(), mergedTags);

            foreach (var tag in mergedObjectTags.Where(t=>!tags.Contains(t)))
            {
                tags.Insert(0, tag);
            }

            var reorderedTags = ReorderTagsAccordingTo(folderDocumentTags, tags);
            _documentTags = new ObservableCollection<ObjectTagValue>(reorderedTags);
            // Folder values with ids already in the document values are dropped. Document values
            // then count only if their tag is in the shown list. For example, folder values x, y
            // and document values y, z, with z removed by MappedTags, give the baseline x, y (y
            // from the document).
            _initialValues = _initialValues.Where(v => documentTagValues.All(d => d.Id != v.Id))
                .Concat(documentTagValues.Where(v => _documentTags.Any(t => t.Id == v.Id))).ToList();
            // The child now shows the new list, or the all-objects list if ApplyToAll is on.
            SetActualTagList();
        }

        /// <summary>
        /// An empty order list returns the target unchanged. Otherwise the tags found in
        /// orderedTags come first, in that order, and the others (merge, comment and further
        /// document tags) follow in their own order.
        /// </summary>
        private ObservableCollection<ObjectTagValue> ReorderTagsAccordingTo(List<ObjectTag> orderedTags, ObservableCollection<ObjectTagValue> target)
        {
            var result = new ObservableCollection<ObjectTagValue>();

            // Returning the target itself, not the empty result, keeps the order MappedTags
            // produced.
            if (orderedTags.Count == 0)
                return target;

            // Example: folder order a, b and target m, c, a, comment, b give a, b, m, c, comment.
            // Folder ids missing from the target are skipped.
            foreach (var tag in orderedTags)
            {
                var found = target.FirstOrDefault(t => t.Id == tag.Id);
                
                if (found != null) result.Add(found);
            }
            foreach (var tag in target.Where(t => orderedTags.All(o => o.Id != t.Id)))
                result.Add(tag);
            return result;
        }

        private async Task<List<TagValue>> LoadFolderTagValues(List<ObjectDescriptor> files)
        {
            var dic = new Dictionary<string, TagValue>();
            
            // Each object's chain is walked up to the root. The first value seen for an id wins,
            // so a nearer folder overrides its ancestors, and across objects the earlier object's
            // chain wins.
            foreach (var file in files)
            {
                var folder = file.Parent;
                var isInherited = false;
                while (folder != null)
                {
                    List<TagValue> allTags;

                    // When folder values are supplied in the parameters, each folder on the chain
                    // is looked up there instead of calling the service.
                    if (_parameters.FoldersTagsValues?.Count > 0)
                    {
                        allTags = _parameters.FoldersTagsValues[folder];
                    }
                    else
                    {
                        allTags = await _foldersService.FolderTagValues(folder);    
                    }

                    foreach (var tag in allTags)
                    {
                        // The direct parent's values are marked not inherited and every ancestor's
                        // values are marked inherited. For example, with x=1 on the parent and
                        // x=2, y=3 on the grandparent, the result holds x=1 (not inherited) and
                        // y=3 (inherited).
                        tag.IsInherited = isInherited;

                        if (!dic.ContainsKey(tag.Id)) dic.Add(tag.Id, tag);
                    }

                    folder = folder.Parent;

                    if (!isInherited)
                    {
                        isInherited = true;
                    }
                }
            }

            return dic.Values.ToList();
        }

        private async Task<List<PickListValue>> GetTemplatePossibleValues()
        {
            var templates = await _foldersService.AllTemplates();
            // A null or empty template list gives no values. Otherwise each template's display
            // name is used as both title and value.
            if (templates != null && templates.Any())
                return templates.Select(t => new PickListValue
                {
                    Title = t.DisplayName,
                    Value = t.DisplayName
                }).ToList();
            else
                return new List<PickListValue>();
        }

        private ObservableCollection<ObjectTagValue> MappedTags(List<ObjectTag> folderDocumentTags,
            List<TagValue> documentTagValues, List<PickListValue> templatesValues)
        {
            var mappedTags = new ObservableCollection<ObjectTagValue>();

            // Each folder tag definition yields one entry, in folder order, filled from the
            // document's value or the tag's default.
            folderDocumentTags.ForEach(t => mappedTags.Add(CreateObjectTagValue(t, documentTagValues, templatesValues)));
            
            var folderTagIds = folderDocumentTags.Select(t => t.Id).ToList();
            // Document values whose tag is not a folder tag are mapped by the helper after the
            // folder tags, so they follow them.
            var additionalTags = documentTagValues.Where(v => !folderTagIds.Contains(v.Id)).ToList();
            
            _TagValueHelper.MapTagValues(additionalTags, AllTags, templatesValues, mappedTags, false, false);

            AddCommentTagIfNotAdded(mappedTags);

            // Tags already given values by the caller are removed from the editable list. Their
            // values are kept so that saving still sets them.
            if (_parameters.TagValues != null)
            {
                foreach (var tag in _parameters.TagValues)
                {
                    var objTag = mappedTags.FirstOrDefault(x => x.Id == tag.Id);
                    if (objTag != null)
                    {
                        mappedTags.Remove(objTag);
                        _alredayAssignedTags.Add(tag);
                    }
                }
            }


            // Tags in the MERGE: namespace are shown only if they are required, so optional ones
            // never reach the list.
            mappedTags.Where(x => x.Namespace == "MERGE:" && !x.IsRequired)
                .ToList()
                .ForEach(x => mappedTags.Remove(x));
            return mappedTags;
        }

        private ObservableCollection<ObjectTagValue> MappedTags(MasterMergeTags mergeTagsToSet,List<TagValue> folderDocumentTags)
        {
            var mergedTags = new ObservableCollection<ObjectTagValue>();

            // Tag ids that are not found in AllTags are skipped without error.
            foreach (var added in mergeTagsToSet.TagIds.Select(t => AllTags.FirstOrDefault(x => t == x.Descriptor.Id)).Where(x=>x != null))
            {
                mergedTags.Add(CreateObjectTagValue(folderDocumentTags, added));
            }

            // Missing tag ids go in after the regular merge tags and are flagged as added.
            foreach (var added in mergeTagsToSet.MissingTagIds.Select(t => AllTags.FirstOrDefault(x => t == x.Descriptor.Id)).Where(x => x != null))
            {
                mergedTags.Add(CreateObjectTagValue(folderDocumentTags, added, true));
            }

            return mergedTags;
        }

        private ObjectTagValue CreateObjectTagValue(ObjectTag tag, 
            List<TagValue> documentTagValues, List<PickListValue> templatesValues)
        {
            var objectTag = new ObjectTagValue
            {
                Name = tag.Name,
                Namespace = tag.Namespace,
                DisplayName = tag.DisplayName,
                IsRequired = tag.IsRequired,
                IsNotEmpty = tag.IsRequired,
                IsPickList = tag.IsPicklist,
                IsDate = tag.Type == TagType.Date,
                IsTextField = tag.Type != TagType.Date,
                PossibleValues = _TagValueHelper.GetPickValues(tag.PossibleValues),
                IsMultiline = tag.IsMultiline,
            };

            // A value the document already has wins. Otherwise the default from the tag's type is
            // used, which stays null if the tag is not in AllTags.
            objectTag.Value = documentTagValues?.FirstOrDefault(v => v.Id == tag.Id)?.Value ?? AllTags.FirstOrDefault(a => a.Descriptor.Id == tag.Id)?.TypeDefinition.DefaultValue;
            
            objectTag.TagType = tag.Type;

            SetObjectTagValueProperties(objectTag);

            return objectTag;
        }

        private void SetObjectTagValueProperties(ObjectTagValue objectTag)
        {
            if (objectTag.IsPickList)
            {
                objectTag.IsDate = false;
                objectTag.IsTextField = false;

                // A pick list shows the current value, or the default when there is none.
                objectTag.PickValue = objectTag.Value ?? objectTag.DefaultValue;
            }
            else if (objectTag.IsDate)
            {
                // Dates are parsed with the current culture; a date tag with no value shows the
                // current time.
                objectTag.DateValue = objectTag.Value != null 
                    ? Convert.ToDateTime(objectTag.Value, CultureInfo.CurrentCulture) 
                    : DateTime.Now;
            }

            // Every tag built here starts at the same row height, multiline or not.
            objectTag.MultilineHeight = 25;
        }

        private ObjectTagValue CreateObjectTagValue(List<TagValue> folderDocumentTags,
            ITag tag, bool isAdded = false)
        {
            var objectTag = new ObjectTagValue
            {
                Name = tag.Descriptor.Name,
                Namespace = tag.Descriptor.Namespace,
                DisplayName = tag.Descriptor.DisplayName,
                IsPickList = tag.TypeDefinition?.IsPicklist ?? tag.TypeDefinition.Type == TagType.Template,
                IsDate = tag.TypeDefinition.Type == TagType.Date,
                IsTextField = tag.TypeDefinition.Type != TagType.Date,
                PossibleValues = _TagValueHelper.GetPickValues(tag.TypeDefinition.Values),
                IsMultiline = tag.TypeDefinition.IsMultiline,
                DefaultValue = folderDocumentTags?.FirstOrDefault(v => v.Id == tag.Descriptor.Id)?.Value ?? tag.TypeDefinition.DefaultValue,
                Value = folderDocumentTags?.FirstOrDefault(v => v.Id == tag.Descriptor.Id)?.Value ?? tag.TypeDefinition.DefaultValue,
                IsInherited = folderDocumentTags?.FirstOrDefault(v => v.Id == tag.Descriptor.Id)?.IsInherited ?? false,
                TagType = tag.TypeDefinition.Type,
                IsAdded = isAdded
            };

            // A merge tag with no folder value and no type default becomes required, so the user
            // must fill it before Save is enabled.
            objectTag.IsRequired = objectTag.DefaultValue == null;
            objectTag.IsNotEmpty = objectTag.DefaultValue == null;

            SetObjectTagValueProperties(objectTag);

            return objectTag;
        }

        private void AddCommentTagIfNotAdded(ObservableCollection<ObjectTagValue> objectTags)
        {
            // Add comment tag to the end of the collection
            if (objectTags.All(t => t.Id != "DAV:comment"))
            {
                objectTags.Add(new ObjectTagValue
                {
                    Name = "comment",
                    Namespace = "DAV:",
                    DisplayName = CoreTerms.UpdateDocumentTags_Text_Comment,
                    IsRequired = false,
                    IsNotEmpty = false,
                    IsPickList = false,
                    IsTextField = true,
                    IsMultiline = true,
                    TagType = TagType.String
                });
            }
        }

        private async Task UpdateDocumentTags()
        {
            // Uses the spinner shared with SpinnerModel, so the outer busy handling in UpdateTags
            // also covers this spinner.
            UpdateTagValuesControl.SpinnerModel.IsBusy = true;
            try
            {
                await SaveChanges();

                // The refresh goes to the active tab, or to Guid.Empty when there is none, and
                // names the edited objects so the list view reloads them.
                _messageHub.Publish(new RefreshRequested
                {
                    TabId = _tabsService.Value.ActiveTabId ?? Guid.Empty,
                    ChangedObjects = _documentsToUpdate,
                    RefreshTarget = RefreshPanels.ListView
                });

                Close?.Invoke(this, new EventArgs());
            }
            finally
            {
                UpdateTagValuesControl.SpinnerModel.IsBusy = false;
            }
        }

        private async Task SaveChanges()
        {
            // The tag lists are built before the progress starts, so an error while building them
            // leaves no progress open.
            var updateTags = GetTagsToUpdate();

            var progress = _progressHelper.StartProgress();

            // Complete runs even if UpdateTags throws, so the progress does not stay open.
            try
            {
                await _versionService.UpdateTags(updateTags, progress);
            }
            finally
            {
                progress.Complete();
            }
        }

        private List<UpdateObjectTags> GetTagsToUpdate()
        {
            // Ids in the baseline that are gone from the shown list are removed. For example,
            // baseline x, y and shown x, comment give a removal list of y.
            var removeTags = _initialValues?.Where(v => UpdateTagValuesControl.Tags.All(t => t.Id != v.Id)).Select(v => v.Id).ToList();
            // The helper's changed values are joined with the caller-assigned values, and each
            // object gets the same set and remove lists.
            var setTags = _TagValueHelper.GetTagValuesToSet(_initialValues, UpdateTagValuesControl.Tags).Concat(_alredayAssignedTags).ToList();
            List<UpdateObjectTags> updateTags = null;
            // In apply-to-all mode every object in AllDocuments gets the same lists, still
            // computed against the selected objects' baseline.
            if (_applyToAll)
            {
                updateTags = _parameters.AllDocuments.Select(d => new UpdateObjectTags
                {
                    ObjectToUpdate = d,
                    NewName = _documentsToUpdate.Count == 1 ? ChangingDocument : null,
                    OldName = _oldName,
                    RemoveTags = removeTags,
                    SetTags = setTags
                }).ToList();
            }
            else
            {
                updateTags = _documentsToUpdate.Select(d => new UpdateObjectTags
                {
                    ObjectToUpdate = d,
                    NewName = _documentsToUpdate.Count == 1 ? ChangingDocument : null,
                    OldName = _oldName,
                    RemoveTags = removeTags,
                    SetTags = setTags
                }).ToList();
            }
            
            return updateTags;
        }

        private bool CanSaveChanges()
        {
            return Validate();
        }
        
        private bool Validate()
        {
            // The child's own view validation is checked first; if it fails, the tag rules below
            // are not evaluated.
            if (!UpdateTagValuesControl.IsViewValid)
            {
                return false;
            }

            if (UpdateTagValuesControl.Tags.Count > 0)
            {
                // A required text tag fails when its value is null or prints as an empty string.
                var emptyRequiredTextTag = UpdateTagValuesControl.Tags.FirstOrDefault(t => 
                    (t.Value == null || string.IsNullOrEmpty(t.Value.ToString())) 
                    && t.IsTextField && t.IsRequired);

                if (emptyRequiredTextTag != null)
                {
                    // Every failing tag reports under the same Field key, so only one message is
                    // shown, whichever tag failed.
                    _validationErrors["Field"] = new List<string> { "Field is required" };
                    RaiseErrorsChanged("Field");

                    return false;
                }

                // A required pick tag fails when nothing is picked, or when its pick matches the
                // title of a possible value marked as not allowed.
                var invalidRequiredPickTag = UpdateTagValuesControl.Tags.FirstOrDefault(t => 
                     (
                     (t.PickValue == null || string.IsNullOrEmpty(t.PickValue.ToString())) ||
                     t.PossibleValues.Any(a => a.Title == t.PickValue && !a.Allow)
                     ) 
                     && t.IsPickList && t.IsRequired);

                if (invalidRequiredPickTag != null)
                {
                    _validationErrors["Field"] = new List<string> { "Field is required" };
                    RaiseErrorsChanged("Field");

                    return false;
                }
            }

            return true;
        }
    }
}
