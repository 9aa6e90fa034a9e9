/*
 * Runs the dialog that creates one folder or edits one or several existing ones. It collects
 * folder tag values, list columns and document tag settings, then saves only what differs from
 * what was loaded. The constructor fixes the mode from the parameters (create, single edit or
 * multiple edit), wires the commands, and starts a background load whose steps depend on that
 * mode. Loaded data is also copied into baseline lists, which the change-detection helpers compare
 * against at save time. A message subscription reloads tags when a tag group change is requested,
 * and a selected template replaces every other edit with just the template path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.DialogsControls;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Models.Version;
using BrasaRio.Utils;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    /// <summary>
    /// The three modes are exclusive: CreateNew comes from the parameters, MultipleEdit means more
    /// than one folder was passed, and EditOneFolder is the remaining case.
    /// </summary>
    public class EditFolderViewModel : BaseDialogViewModel
    {
        public const string HelpNamespace = "EditFolder";

        /// <summary>
        /// Null when the parameters carry no folder list; EditableFolder then falls back to an
        /// empty descriptor.
        /// </summary>
        private readonly List<ObjectDescriptor> editableFolders;
        private readonly IFoldersService foldersService;
        private readonly EditFolderParameters parameters;
        private readonly Lazy<ITabsService> tabsService;
        private readonly ITagsService tagsService;
        private readonly IDialogsService dialogsService;
        private readonly TagValueHelper tagValueHelper;
        private readonly IMessageHub messageHub;
        private string selectedTemplatePath;
        private string folderName;
        private ObservableCollection<Template> templates;
        private ObservableCollection<ITagDescriptor> columns;
        private ObservableCollection<FolderDocumentTag> documentTags;
        /// <summary>
        /// Written by the background load and by the tag-change subscription, and read by
        /// CanSaveChanges. Nothing resets it, so one failed load blocks saving until the dialog
        /// closes.
        /// </summary>
        private volatile bool loadFailed;

        public string Title { get; }

        public string FolderName
        {
            get => folderName;
            set
            {
                folderName = value;
                OnNotifyPropertyChanged(nameof(FolderName));
            }
        }

        public bool CreateNew { get; }
        public bool MultipleEdit { get; }
        public bool EditMode => !CreateNew;
        public BlockScreenViewModel BlockScreenModel { get; set; }
        private SpinnerViewModel spinnerModel { get; set; }
        private string buttonSaveName { get; set; }

        public string SelectedTemplatePath
        {
            get => selectedTemplatePath;
            set
            {
                selectedTemplatePath = value;
                OnNotifyPropertyChanged(nameof(SelectedTemplatePath));
                // HideNotTemplateTabs is computed from the template path, so the UI must be told
                // to re-read it whenever the path changes.
                OnNotifyPropertyChanged(nameof(HideNotTemplateTabs));
            }
        }

        private bool TemplateSelected => !string.IsNullOrEmpty(SelectedTemplatePath);
        /// <summary>
        /// In multiple edit, or once a template is chosen, only the template-related parts apply,
        /// so the other tabs are hidden.
        /// </summary>
        public bool HideNotTemplateTabs => MultipleEdit || TemplateSelected;
        private bool EditOneFolder => !CreateNew && !MultipleEdit;

        public ObservableCollection<Template> Templates
        {
            get => templates;
            set
            {
                templates = value;
                OnNotifyPropertyChanged(nameof(Templates));
            }
        }

        public SpinnerViewModel SpinnerModel
        {
            get => spinnerModel;
            set
            {
                // The tag values control gets the spinner before the field is set. It must
                // therefore already exist when SpinnerModel is first assigned, which is why the
                // constructor sets FolderTagValuesControl just before it.
                FolderTagValuesControl.SpinnerModel = value;
                spinnerModel = value;
                OnNotifyPropertyChanged(nameof(SpinnerModel));
            }
        }

        public UpdateTagValuesViewModel FolderTagValuesControl { get; set; }

        public ObservableCollection<ITagDescriptor> Columns
        {
            get => columns;
            set
            {
                columns = value;
                OnNotifyPropertyChanged(nameof(Columns));
            }
        }

        public ObservableCollection<FolderDocumentTag> DocumentTags
        {
            get => documentTags;
            set
            {
                documentTags = value;
                OnNotifyPropertyChanged(nameof(DocumentTags));
            }
        }

        public string ButtonSaveName
        {
            get => buttonSaveName;
            set
            {
                buttonSaveName = value;
                OnNotifyPropertyChanged(nameof(ButtonSaveName));
            }
        }

        public ICommand Save { get; }
        public ICommand Cancel { get; }
        public ICommand AddColumns { get; }
        public ICommand AddDocumentTags { get; }
        public ICommand RemoveColumn { get; set; }

        /// <summary>
        /// Edits act on the first folder only; multiple edit goes through editableFolders as a
        /// whole instead.
        /// </summary>
        private ObjectDescriptor EditableFolder
        {
            get
            {
                if (editableFolders == null || !editableFolders.Any())
                {
                    return new ObjectDescriptor();
                }

                return editableFolders[0];
            }
        }

        private List<ITag> AllTags { get; set; }
        private List<PickListValue> TemplatesPicklistValues { get; set; }
        /// <summary>
        /// Baselines, filled once per load, that the save path compares the displayed collections
        /// against to find additions, removals and reorders.
        /// </summary>
        private readonly List<TagValue> initialFolderTags = new List<TagValue>();
        private readonly List<ITagDescriptor> initialFolderColumns = new List<ITagDescriptor>();
        private readonly List<FolderDocumentTag> initialDocumentTags = new List<FolderDocumentTag>();

        public EditFolderViewModel(
            ICommandProvider commandProvider,
            IDialogsService dialogsService,
            IMessageHub messageHub,
            ITagsService tagsService,
            EditFolderParameters parameters,
            IFoldersService foldersService,
            Lazy<ITabsService> tabsService,
            TagValueHelper tagValueHelper,
            UpdateTagValuesViewModel folderTagValuesControl,
            SpinnerViewModel spinnerModel,
            BlockScreenViewModel blockScreenModel,
            HelpHelper helpHelper)
        {
            this.foldersService = foldersService;
            this.tabsService = tabsService;
            this.dialogsService = dialogsService;
            this.tagValueHelper = tagValueHelper;
            this.tagsService = tagsService;
            this.messageHub = messageHub;
            this.parameters = parameters;

            // Each folder is cast to its base descriptor. With no list, the null stays and
            // MultipleEdit evaluates null > 1 as false.
            editableFolders = parameters.Folders?.Select(f => (ObjectDescriptor)f).ToList();
            MultipleEdit = parameters.Folders?.Count > 1;

            Title = parameters.CreateNew
                     ? CoreTerms.EditFolder_Title_NewFolder
                     : CoreTerms.EditFolder_Title_EditFolder;

            ButtonSaveName = parameters.CreateNew
                     ? CoreTerms.EditFolder_Button_CreateFolder
                     : CoreTerms.EditFolder_Button_UpdateFolder;

            CreateNew = parameters.CreateNew;
            HelpLink = helpHelper.GetHelpLink(HelpNamespace);

            // Only existing folders get a name up front; a new folder starts with no name, so
            // Validate fails until the user types one.
            if (EditMode)
            {
                SetFolderName(parameters.Folders);
            }

            BlockScreenModel = blockScreenModel;
            Columns = new ObservableCollection<ITagDescriptor>();
            FolderTagValuesControl = folderTagValuesControl;
            SpinnerModel = spinnerModel;
            // The tag control is reset to an empty list so Validate and save can read Tags before
            // the background load replaces it.
            FolderTagValuesControl.AddActionType = AddTagsActionType.AddFolderTags;
            FolderTagValuesControl.Tags = new ObservableCollection<ObjectTagValue>();
            FolderTagValuesControl.IsNotEmpty = true;
            DocumentTags = new ObservableCollection<FolderDocumentTag>();

            Cancel = commandProvider.CreateRelayCommand(
                o =>
                {
                    dialogsService.CloseDialog(this);
                });

            // Any exception from saving clears both busy flags, so the dialog is usable again, and
            // is shown as an information message under the dialog title.
            Save = commandProvider.CreateRelayCommand(
                o => CanSaveChanges(),
                async o =>
                {
                    try
                    {
                        await SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        SpinnerModel.IsBusy = false;
                        BlockScreenModel.IsBusy = false;
                        dialogsService.Information(new InformationParameters
                        {
                            Title = Title,
                            Text = ex.Message
                        });
                    }
                });

            // The picker gets the current column ids; its callback receives the full resulting
            // selection, not just the additions.
            AddColumns = commandProvider.CreateRelayCommand(p =>
            {
                dialogsService.Open<AddTagsParameters>(Dialog.AddTags, new AddTagsParameters
                {
                    ActionType = AddTagsActionType.AddFolderColumns,
                    ExistingTagIds = Columns.Select(c => c.Id).ToList(),
                    RequiredTagIds = new List<string>(),
                    AddCallback = AddAndRemoveFolderColumns
                });
            });

            AddDocumentTags = commandProvider.CreateRelayCommand(o =>
            {
                dialogsService.Open<AddTagsParameters>(Dialog.AddTags, new AddTagsParameters
                {
                    ActionType = AddTagsActionType.AddDocumentTagsForFolder,
                    ExistingTagIds = DocumentTags.Select(t => t.Id).ToList(),
                    RequiredTagIds = new List<string>(),
                    AddCallback = AddAndRemoveDocumentTags
                });
            });

            // The loaders run in order because LoadFolderTags maps values using AllTags and
            // TemplatesPicklistValues, which the first two calls fill. While loading, the save
            // button shows a loading label and the busy flags block saving.
            Task.Run(async () =>
            {
                SpinnerModel.IsBusy = true;
                BlockScreenModel.IsBusy = true;
                ButtonSaveName = CoreTerms.Common_Button_Loading;

                try
                {
                    await LoadAllTags();
                    await LoadAllTemplates();

                    // A new folder takes its template choices and starting document tags from the
                    // parent folder it is created in.
                    if (CreateNew)
                    {
                        await LoadTemplates(parameters.RootFolder);
                        await LoadParentDocumentTags(parameters.RootFolder);
                    }

                    // Columns are not edited in multiple edit, so they are loaded only for create
                    // (defaults) or single edit (the folder's own).
                    if (!MultipleEdit)
                    {
                        await LoadColumns();
                    }

                    if (EditOneFolder)
                    {
                        await LoadFolderTags();
                        await LoadDocumentTags();
                    }
                }
                catch (Exception)
                {
                    // Any loading error is not shown; it only marks the load as failed so
                    // CanSaveChanges stays false.
                    loadFailed = true;
                }
                finally
                {
                    // Runs on success or failure, so the busy flags never stay set and the button
                    // label always returns to the mode's save text.
                    SpinnerModel.IsBusy = false;
                    BlockScreenModel.IsBusy = false;
                    ButtonSaveName = parameters.CreateNew
                     ? CoreTerms.EditFolder_Button_CreateFolder
                     : CoreTerms.EditFolder_Button_UpdateFolder;
                }
            });

            RemoveColumn = commandProvider.CreateRelayCommand(RemoveSelectedColumn);

            // A requested tag group change reloads the tag definitions and, for a single folder,
            // its tag values and document tags. Errors here also block saving.
            var subscription = messageHub
                .Messages<CommonChangeRequest>()
                .Where(m => m.Action == CommonAction.TagGroupChangeRequested)
                .Subscribe(async e =>
                {
                    try
                    {
                        await LoadAllTags();

                        if (EditOneFolder)
                        {
                            await LoadFolderTags();
                            await LoadDocumentTags();
                        }
                    }
                    catch (Exception)
                    {
                        loadFailed = true;
                    }
                });

            // Tying the subscription to the view model's disposal stops reloads from reaching a
            // closed dialog.
            RegisterForDispose(subscription);
        }

        private void SetFolderName(List<NamedObjectDescriptor> folders)
        {
            if (folders == null)
            {
                return;
            }

            // One folder shows its own name; several show the formatted count label, e.g. three
            // folders give the label with 3 in it. That text also passes Validate's empty-name
            // check.
            FolderName = folders.Count == 1
                ? folders[0].Name
                : string.Format(CoreTerms.EditFolder_Label_Folders, folders.Count);
        }

        private bool CanSaveChanges()
        {
            // Save needs a successful load, no save or load in progress, and no validation errors.
            return !loadFailed && !SpinnerModel.IsBusy && Validate();
        }

        private async Task LoadTemplates(ObjectDescriptor parentFolder)
        {
            var parentTemplates = await foldersService.TemplatesForFolder(parentFolder);

            var mappedTemplates = new ObservableCollection<Template>();
            parentTemplates.ForEach(mappedTemplates.Add);

            Templates = mappedTemplates;
            // The template marked IsSelected is preselected. If none is marked, the path stays
            // null, TemplateSelected is false, and the full property set is saved.
            SelectedTemplatePath = parentTemplates.FirstOrDefault(t => t.IsSelected)?.Path?.ToString();
        }

        private async Task LoadAllTags()
        {
            AllTags = await tagsService.AllTags();
            FolderTagValuesControl.AllTags = AllTags;
        }

        private async Task LoadAllTemplates()
        {
            var allTemplates = await foldersService.AllTemplates();
            // Each template's display name is used as both title and value. A null result gives an
            // empty list, so the tag mapper never receives null.
            TemplatesPicklistValues = allTemplates?.Select(t => new PickListValue
            {
                Title = t.DisplayName,
                Value = t.DisplayName
            }).ToList() ?? new List<PickListValue>();
            FolderTagValuesControl.TemplatePicklistValues = TemplatesPicklistValues;
        }

        private async Task LoadFolderTags()
        {
            if (!EditOneFolder)
            {
                return;
            }

            var tagValues = await foldersService.FolderTagValues(EditableFolder);

            // The unmodified values become the baseline for working out which tags were removed,
            // set or reordered on save.
            initialFolderTags.AddRange(tagValues);

            var objectTagValues = new ObservableCollection<ObjectTagValue>();

            tagValueHelper.MapTagValues(tagValues, AllTags, TemplatesPicklistValues, objectTagValues,
                isRequired: false, isNotEmpty: true);

            FolderTagValuesControl.Tags = objectTagValues;
            FolderTagValuesControl.SetMaxHeight();
            FolderTagValuesControl.IsNotEmpty = true;
        }

        private async Task LoadColumns()
        {
            List<ITagDescriptor> tagDescriptors;
            if (CreateNew)
            {
                tagDescriptors = await foldersService.DefaultColumnDescriptors();
            }
            else
            {
                tagDescriptors = await foldersService.Columns(EditableFolder);
            }

            // For a new folder the defaults are the baseline, but GetNewColumns ignores the
            // baseline in create mode and sends every column.
            initialFolderColumns.AddRange(tagDescriptors);

            var mappedColumns = new ObservableCollection<ITagDescriptor>();

            tagDescriptors.ForEach(c => mappedColumns.Add(c));

            Columns = mappedColumns;
        }

        private async Task LoadDocumentTags()
        {
            if (!EditOneFolder)
            {
                return;
            }

            // The displayed list keeps the service's own instances, while the baseline below holds
            // copies.
            var documentTags = await foldersService.DocumentTags(EditableFolder);

            // The baseline holds copies, so toggling IsRequired on the displayed items doesn't
            // change it.
            initialDocumentTags.AddRange(documentTags
                .Select(t => new FolderDocumentTag(t)
                {
                    IsRequired = t.IsRequired
                })
                .ToList());

            var mappedTags = new ObservableCollection<FolderDocumentTag>();
            documentTags.ForEach(mappedTags.Add);

            DocumentTags = mappedTags;
        }

        private async Task LoadParentDocumentTags(ObjectDescriptor parent)
        {
            var documentTags = await foldersService.DocumentTags(parent);

            // In create mode the parent's tags are the baseline, although GetNewFileMetaTags sends
            // all tags for a new folder regardless.
            initialDocumentTags.AddRange(documentTags
                .Select(t => new FolderDocumentTag(t)
                {
                    IsRequired = t.IsRequired
                })
                .ToList());

            var mappedTags = new ObservableCollection<FolderDocumentTag>();
            documentTags.ForEach(mappedTags.Add);

            DocumentTags = mappedTags;
        }

        /// <summary>
        /// Applies the picker's full selection in two passes. Ids not yet shown are added if
        /// AllTags knows them (unknown ids are dropped), then columns whose id is no longer
        /// selected are removed. Example: columns [A,B] and selection [B,C] give [A,B,C] and then
        /// [B,C]. New columns go to the end.
        /// </summary>
        private void AddAndRemoveFolderColumns(List<string> tagIds)
        {
            foreach (var tagId in tagIds)
            {
                if (Columns.All(t => t.Id != tagId))
                {
                    var tag = AllTags.FirstOrDefault(t => t.Descriptor.Id == tagId);
                    if (tag != null)
                    {
                        Columns.Add(tag.Descriptor);
                    }
                }
            }

            // ToList takes a snapshot so removing from Columns does not disturb the running
            // enumeration.
            foreach (var tag in Columns.Where(t => !tagIds.Contains(t.Id)).ToList())
            {
                Columns.Remove(tag);
            }
        }

        /// <summary>
        /// Same two-pass merge as for columns; tags added here start as not required.
        /// </summary>
        private void AddAndRemoveDocumentTags(List<string> tagIds)
        {
            foreach (var tagId in tagIds)
            {
                if (DocumentTags.All(t => t.Id != tagId))
                {
                    var tag = AllTags.FirstOrDefault(t => t.Descriptor.Id == tagId);
                    if (tag != null)
                    {
                        DocumentTags.Add(new FolderDocumentTag(tag.Descriptor)
                        {
                            IsRequired = false
                        });
                    }
                }
            }

            foreach (var tag in DocumentTags.Where(t => !tagIds.Contains(t.Id)).ToList())
            {
                DocumentTags.Remove(tag);
            }
        }

        /// <summary>
        /// Flow: build or pick the target, and in create mode check for a name clash and create the
        /// folder. Then save either the bulk tags (multiple edit) or the full properties, and close
        /// the dialog. The busy flags are set for the whole operation and cleared on each exit path
        /// shown.
        /// </summary>
        private async Task SaveChanges()
        {
            var folder = CreateNew ? GetNewFolder() : EditableFolder;
            bool saveChangesEnabled = true;

            ButtonSaveName = CreateNew ? CoreTerms.EditFolder_Button_CreateFolder : CoreTerms.EditFolder_Button_UpdateFolder;
            SpinnerModel.IsBusy = true;
            BlockScreenModel.IsBusy = true;

            if (CreateNew)
            {
                // A clash stops the save before anything is created. The flags are cleared so the
                // user can rename and retry without reopening.
                if (await foldersService.FolderAlreadyExists(folder))
                {
                    saveChangesEnabled = false;

                    dialogsService.Information(new InformationParameters
                    {
                        Title = CoreTerms.EditFolder_Title_FolderAlreadyExists,
                        Text = string.Format(CoreTerms.EditFolder_Message_YouCannotCreateAFolderWithThisName,
                        FolderName, folder.Parent.Path)
                    });

                    ButtonSaveName = CreateNew ? CoreTerms.EditFolder_Button_CreateFolder : CoreTerms.EditFolder_Button_UpdateFolder;
                    SpinnerModel.IsBusy = false;
                    BlockScreenModel.IsBusy = false;

                    return;
                }

                // After creation the same descriptor is used to set the properties of the new
                // folder.
                await foldersService.Create(folder);
            }

            if (saveChangesEnabled)
            {
                if (MultipleEdit)
                {
                    // Bulk edit only sets the listed tag values on every folder and removes
                    // nothing. With no tags listed, no call is made and the dialog just closes.
                    if (FolderTagValuesControl.Tags.Any())
                    {
                        await foldersService.SetFoldersTags(new UpdateFoldersTags
                        {
                            FoldersToUpdate = editableFolders,
                            SetTags = FolderTagValuesControl.Tags
                                .Select(t => new TagValue
                                {
                                    Id = t.Id,
                                    Value = t.Value
                                })
                                .ToList()
                        });
                    }
                }
                else
                {
                    await SaveFolderProperties(folder);
                }

                ButtonSaveName = CreateNew ? CoreTerms.EditFolder_Button_CreateFolder : CoreTerms.EditFolder_Button_UpdateFolder;
                SpinnerModel.IsBusy = false;
                BlockScreenModel.IsBusy = false;

                dialogsService.CloseDialog(this);
            }
        }

        private async Task SaveFolderProperties(ObjectDescriptor folder)
        {
            SpinnerModel.IsBusy = true;

            try
            {
                // Without a template, RemoveTags holds baseline tags missing from the control.
                // Example: baseline [A,B] and current [B,C] remove A, while SetTags is worked out
                // by the helper from the same two lists.
                var properties = !TemplateSelected
                    ? new FolderProperties
                    {
                        ObjectToUpdate = folder,
                        RemoveTags = initialFolderTags
                            .Where(v => FolderTagValuesControl.Tags.All(t => t.Id != v.Id))
                            .Select(v => v.Id)
                            .ToList(),
                        SetTags = tagValueHelper.GetTagValuesToSet(initialFolderTags, FolderTagValuesControl.Tags),
                        FolderTagsOrder = GetFolderTagsOrder(),
                        ColumnIds = GetNewColumns(),
                        DocumentTags = GetNewFileMetaTags()
                    }
                    : new FolderProperties
                    {
                        ObjectToUpdate = folder,
                        TemplatePath = SelectedTemplatePath
                    };

                // Nothing is sent when no part differs. After a save, the list view of the active
                // tab, or Guid.Empty when none is active, is asked to refresh with the folder
                // selected.
                if (PropertiesAreChanged(properties))
                {
                    await foldersService.Save(properties);

                    // show updated properties in ListView panel
                    messageHub.Publish(new RefreshRequested
                    {
                        TabId = tabsService.Value.ActiveTabId ?? Guid.Empty,
                        SelectedItems = new List<ObjectDescriptor> { folder },
                        RefreshTarget = RefreshPanels.ListView
                    });
                }
            }
            finally
            {
                SpinnerModel.IsBusy = false;
            }
        }

        /// <summary>
        /// An empty list means "order unchanged". A new folder, or any change to values or order,
        /// sends the full current id order.
        /// </summary>
        private List<string> GetFolderTagsOrder()
        {
            return !CreateNew
                && !tagValueHelper.TagsWereChanged(initialFolderTags, FolderTagValuesControl.Tags)
                && !tagValueHelper.TagsOrderWasChanged(initialFolderTags, FolderTagValuesControl.Tags)
                ? new List<string>()
                : FolderTagValuesControl.Tags.Select(t => t.Id).ToList();
        }

        /// <summary>
        /// Same convention as the tag order: empty means unchanged, and create mode always sends
        /// every current column id.
        /// </summary>
        private List<string> GetNewColumns()
        {
            return !CreateNew && !ColumnsWereChanged()
                ? new List<string>()
                : Columns.Select(c => c.Id).ToList();
        }

        /// <summary>
        /// Order counts as a change: baseline [A,B] against current [B,A] has the same members, but
        /// SequenceEqual is false, so this returns true.
        /// </summary>
        private bool ColumnsWereChanged()
        {
            var initialIds = initialFolderColumns.Select(c => c.Id).ToList();
            var currentIds = Columns.Select(c => c.Id).ToList();
            return tagValueHelper.TagsAddedOrRemoved(initialIds, currentIds)
                || !initialIds.SequenceEqual(currentIds);
        }

        private List<FileMetatag> GetNewFileMetaTags()
        {
            return !CreateNew && !FileMetaTagsWereChanged()
                ? new List<FileMetatag>()
                : GetAllFileMetaTags();
        }

        /// <summary>
        /// The second test compares required flags against the baseline copies. A tag missing from
        /// the baseline yields null, which never equals a bool, so it counts as changed. Example: a
        /// tag required in the baseline but unticked now compares true with false, which counts as
        /// a change.
        /// </summary>
        private bool FileMetaTagsWereChanged()
        {
            var initialIds = initialDocumentTags.Select(i => i.Id).ToList();
            var currentIds = DocumentTags.Select(t => t.Id).ToList();

            return tagValueHelper.TagsAddedOrRemoved(initialIds, currentIds)
                || DocumentTags.Any(documentTag => !(initialDocumentTags
                .FirstOrDefault(t => t.Id == documentTag.Id)?.IsRequired == documentTag.IsRequired));
        }

        /// <summary>
        /// Every displayed tag is sent with its current required flag, not just the ones that
        /// changed.
        /// </summary>
        private List<FileMetatag> GetAllFileMetaTags()
        {
            return DocumentTags
                .Select(t => new FileMetatag(t)
                {
                    IsRequired = t.IsRequired
                })
                .ToList();
        }

        /// <summary>
        /// TemplateSelected comes first. The template branch does not fill the list fields, so the
        /// short-circuit stops them from being read in that case.
        /// </summary>
        private bool PropertiesAreChanged(FolderProperties folderProperties)
        {
            return TemplateSelected
                || folderProperties.SetTags.Any()
                || folderProperties.RemoveTags.Any()
                || folderProperties.FolderTagsOrder.Any()
                || folderProperties.ColumnIds.Any()
                || folderProperties.DocumentTags.Any()
                || FileMetaTagsWereChanged();
        }

        /// <summary>
        /// Builds the path by appending the trimmed name and a slash to the root path text.
        /// Example: root path "/docs/" and name " Reports " give "/docs/Reports/".
        /// </summary>
        private ObjectDescriptor GetNewFolder()
        {
            return new ObjectDescriptor
            {
                Path = new WebDavClient.Models.DavPath($"{parameters.RootFolder.Path}{FolderName.Trim()}/")
            };
        }

        /// <summary>
        /// An empty name fails at once, without updating any error entries. Otherwise the name and
        /// tag checks each add or clear one error key and raise ErrorsChanged for it. The result is
        /// whatever HasErrors reports after these updates.
        /// </summary>
        private bool Validate()
        {
            if (string.IsNullOrEmpty(FolderName))
            {
                return false;
            }

            if (!EncodingHelper.CheckNameIllegalCharacters(FolderName) && !string.IsNullOrEmpty(FolderName))
            {
                _validationErrors["FolderName"] = new List<string> { ClientTerms.InformationDialog_IllegalCharactersInSingleFolder };
                RaiseErrorsChanged("FolderName");
            }
            else
            {
                _validationErrors.Remove("FolderName");
                RaiseErrorsChanged("FolderName");
            }

            if (FolderTagValuesControl.Tags.Count > 0)
            {
                if (FolderTagValuesControl.Tags.FirstOrDefault(t => t.Value == null && t.IsTextField) != null)
                {
                    _validationErrors["Field"] = new List<string> { CoreTerms.Common_Message_FieldIsRequired };
                    RaiseErrorsChanged("Field");
                }
                else
                {
                    _validationErrors.Remove("Field");
                    RaiseErrorsChanged("Field");
                }

                // A tag fails when it is a text field with no value or a pick list with no picked
                // value, and that sets the shared "Field" error.
                if (FolderTagValuesControl.Tags.FirstOrDefault(t => (t.Value == null && t.IsTextField) || (t.PickValue == null && t.IsPickList)) != null)
                {
                    _validationErrors["Field"] = new List<string> { CoreTerms.Common_Message_FieldIsRequired };
                    RaiseErrorsChanged("Field");
                }
                else
                {
                    _validationErrors.Remove("Field");
                    RaiseErrorsChanged("Field");
                }
            }

            return !HasErrors;
        }

        /// <summary>
        /// The command parameter is cast directly, so it must be the column descriptor shown in the
        /// list.
        /// </summary>
        private void RemoveSelectedColumn(object deleteItem)
        {
            Columns.Remove((ITagDescriptor)deleteItem);
        }
    }
}
