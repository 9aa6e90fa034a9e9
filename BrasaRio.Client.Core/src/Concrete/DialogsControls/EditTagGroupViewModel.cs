/*
 * Backs a dialog form that creates or edits one tag group. The editing properties mirror a
 * TagGroup, and NewTagGroupSelected switches between a blank new group and values copied from
 * SelectedTagGroup. The constructor starts a background load of group names into Groups and wires
 * the Save, Delete and Cancel commands, whose can-execute checks also set IsSaveEnabled and
 * IsDeleteEnabled. Saving copies the form onto SelectedTagGroup and calls the tag service on a
 * pool thread, while deleting asks for confirmation first. After success, both rebuild Groups as a
 * new collection, publish the updated list and a TagGroupChangeRequested request on the message
 * hub, and report a file the service could not access.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Concrete.DialogsControls
{
    /// <summary>
    /// Each property setter stores its value and raises the base class change notification. The
    /// setters for SelectedTagGroup, NewTagGroupSelected and GroupName also write other properties,
    /// so the order in which these are set matters.
    /// </summary>
    public class EditTagGroupViewModel : BaseViewModel
    {
        /// <summary>
        /// The services used after construction: tagService loads, saves and deletes, messageHub
        /// tells other views of changes, and dialogsService shows confirmation and warning dialogs.
        /// </summary>
        private readonly ITagsAdminService tagService;
        private readonly IMessageHub messageHub;
        private readonly IDialogsService dialogsService;

        /// <summary>
        /// Only its values are read: ChangesMade rejects a new group whose GroupName equals any
        /// value. It is not assigned in this class, so it must be set before Save's can-execute
        /// check runs for a named new group, because ContainsValue is called on it.
        /// </summary>
        public Dictionary<string, string> TagGroupDescriptorNames;

        private bool isNotNullId;
        private bool isEmptyGroup;
        /// <summary>
        /// Starts true, so a fresh instance counts as a new group. Assigning the field does not run
        /// the setter's reset of the form.
        /// </summary>
        private bool newTagGroupSelected = true;
        private int selectedIndex;
        private TagGroup selectedTagGroup;
        private string groupName;
        private string internalName;
        private string sequence;
        private string saveButtonTitle;
        private bool isSeenInDetailPane;
        private bool isUsedInAdvancedSearch;
        private bool isAddedAsAColumn;
        private bool isSetOnCheckInDocument;
        private bool isSetWhenCreatingFolder;
        private bool isAllowMultipleOccurrences;
        private bool foundByName;
        private string parentGroup;
        private ObservableCollection<string> groups;
        private ObservableCollection<string> files;
        private bool isDeleteEnabled;
        private bool isSaveEnabled;
        private bool isCancelVisible;

        public ICommand Save { get; set; }
        public ICommand Delete { get; set; }
        public ICommand Cancel { get; set; }

        public bool IsNotNullId
        {
            get { return isNotNullId; }
            set
            {
                isNotNullId = value;
                OnNotifyPropertyChanged(nameof(IsNotNullId));
            }
        }

        public bool IsEmptyGroup
        {
            get { return isEmptyGroup; }
            set
            {
                isEmptyGroup = value;
                OnNotifyPropertyChanged(nameof(IsEmptyGroup));
            }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                OnNotifyPropertyChanged(nameof(SelectedIndex));
            }
        }

        public TagGroup SelectedTagGroup
        {
            get { return selectedTagGroup; }
            set
            {
                selectedTagGroup = value;
                // Any new selection puts SelectedIndex back to 0.
                SelectedIndex = 0;

                // Values are copied into the form only when editing an existing group. In
                // new-group mode this setter receives a blank TagGroup from NewTagGroupSelected,
                // and the form keeps its defaults. GroupName is set before InternalName, and with
                // new-group mode off the GroupName setter derives nothing, so the stored internal
                // name is kept as is.
                if ((selectedTagGroup != null)
                    && (!NewTagGroupSelected))
                {
                    GroupName = selectedTagGroup.Descriptor.DisplayName;
                    ParentGroup = selectedTagGroup.ParentGroupName;
                    IsSeenInDetailPane = selectedTagGroup.IsViewable;
                    IsUsedInAdvancedSearch = selectedTagGroup.IsQueryable;
                    IsAddedAsAColumn = selectedTagGroup.CanUseAsColumn;
                    IsSetOnCheckInDocument = selectedTagGroup.IsEditable;
                    IsSetWhenCreatingFolder = selectedTagGroup.CanUseForFolder;
                    IsAllowMultipleOccurrences = selectedTagGroup.MultipleOccurrenceAllowed;
                    InternalName = selectedTagGroup.Descriptor.InternalName;
                    Sequence = selectedTagGroup.Sequence;
                    IsCancelVisible = false;
                    
                }
                OnNotifyPropertyChanged(nameof(SelectedTagGroup));
            }
        }

        public bool NewTagGroupSelected
        {
            get { return newTagGroupSelected; }
            set
            {
                // The field is written before the resets below. That way GroupName's setter sees
                // new-group mode, and the SelectedTagGroup assignment skips copying values.
                newTagGroupSelected = value;
                SelectedIndex = 0;

                if (value)
                {
                    IsNotNullId = false;
                    GroupName = null;
                    // Defaults for a new group: the five visibility and use flags are on, and
                    // multiple occurrences are off.
                    IsSeenInDetailPane = true;
                    IsUsedInAdvancedSearch = true;
                    IsAddedAsAColumn = true;
                    IsSetOnCheckInDocument = true;
                    IsSetWhenCreatingFolder = true;
                    IsAllowMultipleOccurrences = false;
                    InternalName = null;
                    Sequence = null;
                    // The blank group takes the currently chosen ParentGroup, so a parent picked
                    // before switching to new mode carries into the new group.
                    SelectedTagGroup = new TagGroup { ParentGroupName = ParentGroup };
                    IsEmptyGroup = true;
                    IsCancelVisible = true;
                }
                else
                {
                    // Leaving new mode changes nothing else, and the form keeps its values until
                    // SelectedTagGroup is set again.
                    IsCancelVisible = false;
                }

                OnNotifyPropertyChanged(nameof(NewTagGroupSelected));
            }
        }

        public string GroupName
        {
            get { return groupName; }
            set
            {
                groupName = value;
                if (NewTagGroupSelected)
                {
                    // In new-group mode the internal name follows the display name with spaces
                    // removed, e.g. "Project Code" becomes "ProjectCode", and a null name gives a
                    // null internal name. Only the space character is removed, not tabs or other
                    // whitespace.
                    InternalName = groupName?.Replace(" ", "");
                }

                OnNotifyPropertyChanged(nameof(GroupName));
            }
        }

        public string InternalName
        {
            get { return internalName; }
            set
            {
                internalName = value;
                OnNotifyPropertyChanged(nameof(InternalName));
            }
        }

        public string Sequence
        {
            get { return sequence; }
            set
            {
                sequence = value;
                OnNotifyPropertyChanged(nameof(Sequence));
            }
        }

        public string SaveButtonTitle
        {
            get { return saveButtonTitle; }
            set
            {
                saveButtonTitle = value;
                OnNotifyPropertyChanged("SaveButtonTitle");
            }
        }

        public bool IsSeenInDetailPane
        {
            get { return isSeenInDetailPane; }
            set
            {
                isSeenInDetailPane = value;
                OnNotifyPropertyChanged(nameof(IsSeenInDetailPane));
            }
        }

        public bool IsUsedInAdvancedSearch
        {
            get { return isUsedInAdvancedSearch; }
            set
            {
                isUsedInAdvancedSearch = value;
                OnNotifyPropertyChanged(nameof(IsUsedInAdvancedSearch));
            }
        }

        public bool IsAddedAsAColumn
        {
            get { return isAddedAsAColumn; }
            set
            {
                isAddedAsAColumn = value;
                OnNotifyPropertyChanged(nameof(IsAddedAsAColumn));
            }
        }

        public bool IsSetOnCheckInDocument
        {
            get { return isSetOnCheckInDocument; }
            set
            {
                isSetOnCheckInDocument = value;
                OnNotifyPropertyChanged(nameof(IsSetOnCheckInDocument));
            }
        }

        public bool IsSetWhenCreatingFolder
        {
            get { return isSetWhenCreatingFolder; }
            set
            {
                isSetWhenCreatingFolder = value;
                OnNotifyPropertyChanged(nameof(IsSetWhenCreatingFolder));
            }
        }

        public bool IsAllowMultipleOccurrences
        {
            get { return isAllowMultipleOccurrences; }
            set
            {
                isAllowMultipleOccurrences = value;
                OnNotifyPropertyChanged(nameof(IsAllowMultipleOccurrences));
            }
        }

        public bool FoundByName
        {
            get { return foundByName; }
            set
            {
                foundByName = value;
                OnNotifyPropertyChanged(nameof(FoundByName));
            }
        }

        public string ParentGroup
        {
            get { return parentGroup; }
            set
            {
                parentGroup = value;
                OnNotifyPropertyChanged(nameof(ParentGroup));
            }
        }

        public ObservableCollection<string> Groups
        {
            get { return groups; }
            set
            {
                groups = value;
                OnNotifyPropertyChanged(nameof(Groups));
            }
        }

        public ObservableCollection<string> Files
        {
            get { return files; }
            set
            {
                files = value;
                OnNotifyPropertyChanged(nameof(Files));
            }
        }

        public SpinnerViewModel SpinnerDefaultModel { get; set; }
        public SpinnerViewModel SpinnerModel { get; set; }

        public EditTagGroupViewModel(
            SpinnerViewModel spinnerModel,
            SpinnerViewModel spinnerDefaultModel,
            ICommandProvider commandProvider,
            ITagsAdminService tagService,
            IMessageHub messageHub,
            IDialogsService dialogsService)
        {
            SpinnerModel = spinnerModel;
            SpinnerDefaultModel = spinnerDefaultModel;
            this.tagService = tagService;
            this.messageHub = messageHub;
            this.dialogsService = dialogsService;

            // The Save button starts with its normal title, which SaveTagGroup switches while
            // saving and restores afterward. SpinnerDefaultModel starts idle, and only the delete
            // path turns it on.
            SaveButtonTitle = CoreTerms.EditTagGroup_Button_SaveGroup;

            SpinnerDefaultModel.IsBusy = false;

            // A fire-and-forget load on a pool thread: the constructor returns before it finishes,
            // so Groups is not set until the service answers. The empty string at index 0 gives
            // the list a blank first entry. Inside the lambda the local groups hides the field of
            // the same name.
            System.Threading.Tasks.Task.Run(async () =>
            {
                SpinnerModel.IsBusy = true;

                try
                {
                    var groups = await tagService.Groups();
                    groups.Insert(0, "");
                    Groups = new ObservableCollection<string>(groups);
                }
                finally
                {
                    SpinnerModel.IsBusy = false;
                }
            });

            // The can-execute lambdas are assignments. Each evaluation stores its result in
            // IsSaveEnabled or IsDeleteEnabled, raising the change notification, and returns it as
            // the command's answer. Delete is allowed only for an existing group flagged empty,
            // and Cancel is always allowed.
            Save = commandProvider.CreateRelayCommand(
                _ => IsSaveEnabled = ChangesMade(),
                _ =>
                {
                    SaveTagGroup();
                });

            Delete = commandProvider.CreateRelayCommand(
                _ => IsDeleteEnabled = !NewTagGroupSelected && IsEmptyGroup,
                _ =>
                {
                    DeleteTagGroup();
                });

            Cancel = commandProvider.CreateRelayCommand(
                _ => true,
                _ =>
                {
                    CancelTagGroup();
                });
        }

        public bool IsDeleteEnabled
        {
            get { return isDeleteEnabled; }
            set
            {
                isDeleteEnabled = value;
                OnNotifyPropertyChanged(nameof(IsDeleteEnabled));
            }
        }

        public bool IsSaveEnabled
        {
            get { return isSaveEnabled; }
            set
            {
                isSaveEnabled = value;
                OnNotifyPropertyChanged(nameof(IsSaveEnabled));
            }
        }

        public bool IsCancelVisible
        {
            get { return isCancelVisible; }
            set
            {
                isCancelVisible = value;
                OnNotifyPropertyChanged(nameof(IsCancelVisible));
            }
        }

        /// <summary>
        /// Decides whether Save may run. For a new group it is true once GroupName is non-empty and
        /// equals no value in TagGroupDescriptorNames. The match is case-sensitive, so with
        /// "Region" present, "region" passes. For an existing group it is true when any compared
        /// value differs, e.g. IsSeenInDetailPane set to false against a stored true. InternalName
        /// is not compared, so editing only it leaves Save disabled.
        /// </summary>
        public bool ChangesMade()
        {
            if (NewTagGroupSelected &&
                (string.IsNullOrEmpty(GroupName) || TagGroupDescriptorNames.ContainsValue(GroupName)))
                return false; // New group but no GroupName entered OR the name is already in use

            if (!NewTagGroupSelected)
            {
                if ((SelectedTagGroup?.Descriptor.DisplayName != GroupName)
                    || (SelectedTagGroup?.ParentGroupName != ParentGroup)
                    || (SelectedTagGroup?.IsViewable != IsSeenInDetailPane)
                    || (SelectedTagGroup?.IsQueryable != IsUsedInAdvancedSearch)
                    || (SelectedTagGroup?.CanUseAsColumn != IsAddedAsAColumn)
                    || (SelectedTagGroup?.IsEditable != IsSetOnCheckInDocument)
                    || (SelectedTagGroup?.CanUseForFolder != IsSetWhenCreatingFolder)
                    || (SelectedTagGroup?.MultipleOccurrenceAllowed != IsAllowMultipleOccurrences)
                    || (SelectedTagGroup?.Sequence != Sequence)
                   )
                {
                    return true;
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// The form values are written onto SelectedTagGroup on the calling thread before the
        /// background save starts, so the object holds the edits even if the save fails. The names
        /// are written to TagDescriptor, while ChangesMade and the list update read Descriptor.
        /// </summary>
        private void SaveTagGroup()
        {
            SelectedTagGroup.TagDescriptor.DisplayName = GroupName;
            SelectedTagGroup.IsViewable = IsSeenInDetailPane;
            SelectedTagGroup.IsQueryable = IsUsedInAdvancedSearch;
            SelectedTagGroup.CanUseAsColumn = IsAddedAsAColumn;
            SelectedTagGroup.IsEditable = IsSetOnCheckInDocument;
            SelectedTagGroup.CanUseForFolder = IsSetWhenCreatingFolder;
            SelectedTagGroup.MultipleOccurrenceAllowed = IsAllowMultipleOccurrences;
            SelectedTagGroup.TagDescriptor.Name = InternalName;
            SelectedTagGroup.Sequence = Sequence;
            SelectedTagGroup.ParentGroupName = ParentGroup;

            // Runs on a pool thread, so these setters and their notifications run there too. The
            // spinner and saving title stay until the finally block restores them.
            System.Threading.Tasks.Task.Run(async () =>
            {
                SpinnerModel.IsBusy = true;
                SaveButtonTitle = CoreTerms.EditTagGroup_Button_SavingTagGroup;

                Services.Models.Tags.TagResult saveResult = null;
                try
                {
                    saveResult = await tagService.SaveGroup(SelectedTagGroup);
                    // After a successful save, a name not yet in the list is added, the list is sorted and a new collection
                    // is assigned rather than edited in place, and other views get the updated
                    // list through the hub. The check reads the field the constructor load fills.
                    if (saveResult.Success && !groups.Contains(SelectedTagGroup.Descriptor.InternalName))
                    {
                        var newGroupList = new List<string>(groups);
                        newGroupList.Add(SelectedTagGroup.Descriptor.InternalName);
                        newGroupList.Sort();
                        Groups = new ObservableCollection<string>(newGroupList);
                        messageHub.Publish(new TagGroupListUpdated { Groups = newGroupList });
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the save or the list update is shown as a warning with
                    // its message. The return still runs the finally block but skips the
                    // file-access check.
                    dialogsService.Open(Dialog.LogoInformation, new InformationParameters
                    {
                        Title = CoreTerms.Common_Title_Warning,
                        ButtonText = CoreTerms.Common_Button_OK,
                        Text = ex.Message
                    });
                    return;
                }
                finally
                {
                    SpinnerModel.IsBusy = false;
                    SaveButtonTitle = CoreTerms.EditTagGroup_Button_SaveGroup;
                    // A non-null result means SaveGroup returned, whether or not it succeeded, and
                    // the form then leaves new-group mode. The NewTagGroupSelected setter resets
                    // SelectedIndex and hides Cancel. Delete and Save keep these values only until
                    // the next can-execute check recomputes them.
                    if (saveResult != null)
                    {
                        NewTagGroupSelected = false;
                        IsDeleteEnabled = true;
                        IsSaveEnabled = false;
                        IsCancelVisible = false;
                    }

                    // The change request is published only for a successful result, and a null
                    // result counts as failure through ?? false.
                    if (saveResult?.Success ?? false)
                        messageHub.Publish(new CommonChangeRequest
                        {
                            Action = CommonAction.TagGroupChangeRequested
                        });
                }

                // Reached only when SaveGroup returned normally. If it threw, the catch returns
                // before this point, which keeps saveResult from being null
                // here.
                InformIfFileIsNotAccessible(saveResult, SelectedTagGroup.Descriptor.FilePath);
            });
        }

        /// <summary>
        /// Nothing is deleted unless the user confirms, and cancelling does nothing. Delete shows
        /// progress on SpinnerDefaultModel, not the SpinnerModel used by load and save.
        /// </summary>
        private void DeleteTagGroup()
        {
            dialogsService.Confirmation(new ConfirmationParameters
            {
                Title = CoreTerms.Common_Title_Warning,
                Text = CoreTerms.Common_Text_WantToDeleteThisGroup,

                ConfirmCallback = async () =>
                {
                    SpinnerDefaultModel.IsBusy = true;
                    Services.Models.Tags.TagResult deleteResult = null;
                    try
                    {
                        // There is no catch here. An exception from the service or the list update
                        // runs the finally block and leaves the callback, which skips the
                        // file-access check below.
                        deleteResult = await tagService.DeleteTagGroup(selectedTagGroup.TagDescriptor);

                        // As in the save path, the name is removed from a copy, a new collection
                        // is assigned and the same list is published. Nothing changes if the name
                        // is not in the list.
                        if (deleteResult.Success && groups.Contains(SelectedTagGroup.Descriptor.InternalName))
                        {
                            var newGroupList = new List<string>(groups);
                            newGroupList.Remove(SelectedTagGroup.Descriptor.InternalName);
                            Groups = new ObservableCollection<string>(newGroupList);
                            messageHub.Publish(new TagGroupListUpdated { Groups = newGroupList });
                        }
                    }
                    finally
                    {
                        if (deleteResult?.Success ?? false)
                            messageHub.Publish(new CommonChangeRequest
                            {
                                Action = CommonAction.TagGroupChangeRequested
                            });
                        SpinnerDefaultModel.IsBusy = false;
                    }

                    // Reached only when DeleteTagGroup returned without throwing, so deleteResult
                    // is set here.
                    InformIfFileIsNotAccessible(deleteResult, selectedTagGroup.Descriptor.FilePath);
                },
                CancelCallback = () =>
                {
                }
            });
        }

        /// <summary>
        /// Leaves new-group mode without restoring a previous selection, so the blank TagGroup set
        /// when new mode began stays as SelectedTagGroup. It then clears IsNotNullId and publishes
        /// TagGroupChangeRequested for listeners on the hub.
        /// </summary>
        private void CancelTagGroup()
        {
            NewTagGroupSelected = false;
            IsCancelVisible = false;
            IsNotNullId = false;
            messageHub.Publish(new CommonChangeRequest
            {
                Action = CommonAction.TagGroupChangeRequested
            });
        }
        /// <summary>
        /// Shows a warning only when the result failed and also reports FileNotAccessible; any
        /// other failure is silent here. The given file path is formatted into the localized text.
        /// The result must be non-null, since both flags are read from it.
        /// </summary>
        private void InformIfFileIsNotAccessible(Services.Models.Tags.TagResult saveDeleteResult, string fileName)
        {
            if (!saveDeleteResult.Success && saveDeleteResult.FileNotAccessible)
            {
                dialogsService.Open(Dialog.LogoInformation, new InformationParameters
                {
                    Title = CoreTerms.Common_Title_Warning,
                    ButtonText = CoreTerms.Common_Button_OK,
                    Text = string.Format(
                        CoreTerms.EditTagGroup_Text_ChecoutByAnotherAdmin,
                        fileName)
                });
            }
        }
    }
}
