/*
 * A dialog view model for managing a tree of templates, folders and documents that it loads from
 * the template service. The constructor creates the commands and starts a background load of the
 * tree and of every tag. Selecting a tree node runs ChangeSelection, which first saves any pending
 * edits through SaveChanges, then clears the editor state and loads the chosen item. It also
 * rebinds Save and Delete to that item's kind. Mode flags such as IsFolderSelected,
 * IsDocumentSelected, IsAddFolder, AddFileSelected, IsAddTemplateSelected and IsDefaultSelected
 * decide which panel is shown, and each mode method sets them as a group. Create, add-file and
 * copy operations store a path in pathToSelect before reloading, so that GoToCreatedItem can
 * select the new item once the tree is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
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
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Models.Administration.Templates;
using BrasaRio.Services.Models.Permissions;
using BrasaRio.Services.Models.Tags;
using TemplateTreeItem = BrasaRio.Client.Core.Models.TemplateTreeItem;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    /// <summary>
    /// The dialog view binds to the panel flags and commands exposed here. Save and Delete are
    /// replaced every time the panel changes, so they raise change notification. Most other
    /// commands are created once in the constructor.
    /// </summary>
    public class TemplateManagerViewModel : BaseDialogViewModel
    {
        private readonly ITemplateService templateService;
        private readonly IDialogsService dialogsService;
        private readonly ITagsService tagsService;
        private readonly ICommandProvider commandProvider;
        private readonly IFoldersService foldersService;
        /// <summary>
        /// Backing field for CurrentTemplate. It is null until the first tree load, and from then
        /// on it is reset to an empty Template instead of null.
        /// </summary>
        private Template currentTemplate;

        public CreateNewTemplateViewModel CreateNewTemplateViewModel
        {
            get;
            set;
        }

        public AddFolderToTemplateViewModel AddFolderToTemplateViewModel
        {
            get;
            set;
        }

        /// <summary>
        /// The file chosen for the add-file panel. ValidateNewFile checks its FileName against the
        /// siblings, and SaveFile takes the stored name and source path from its SourceName.
        /// </summary>
        public ChooseDocumentViewModel ChooseDocument { get; }

        public string ButtonDeleteText
        {
            get { return buttonDeleteText; }
            set
            {
                buttonDeleteText = value;
                OnNotifyPropertyChanged("ButtonDeleteText");
            }
        }

        /// <summary>
        /// Typed as object for the tree binding. ValidateNewFolder reads it as a TemplateTreeItem
        /// to look for a sibling folder with the same name.
        /// </summary>
        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                OnNotifyPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// True in the add-template, add-folder and add-file panels. Selecting an existing
        /// template, folder or document sets it back to false.
        /// </summary>
        public bool IsSaveVisible
        {
            get { return isSaveVisible; }
            set
            {
                isSaveVisible = value;
                OnNotifyPropertyChanged("IsSaveVisible");
            }
        }

        public string ButtonText
        {
            get { return buttonText; }
            set
            {
                buttonText = value;
                OnNotifyPropertyChanged("ButtonText");
            }
        }

        public SpinnerViewModel SpinnerModel
        {
            get;
            set;
        }
        /// <summary>
        /// Add-file panel flag. GetTemplatesTree also reads it to decide whether to expand the
        /// branch named by pathToSelect.
        /// </summary>
        public bool AddFileSelected
        {
            get { return addFileSelected; }
            set
            {
                addFileSelected = value;
                OnNotifyPropertyChanged("AddFileSelected");
            }
        }

        public bool IsAddTemplateSelected
        {
            get { return isAddTemplateSelected; }
            set
            {
                isAddTemplateSelected = value;
                OnNotifyPropertyChanged("IsAddTemplateSelected");
            }
        }

        /// <summary>
        /// Bound to the dialog's discard action. Nothing is saved when it runs.
        /// </summary>
        public ICommand CancelChanges { get; set; }

        public EditTemplateDocumentViewModel EditTemplateDocumentViewModel
        {
            get { return editTemplateDocumentViewModel; }
            set
            {
                editTemplateDocumentViewModel = value;
                OnNotifyPropertyChanged("EditTemplateDocumentViewModel");
            }
        }

        public EditTemplateFolderViewModel EditTemplateFolderViewModel
        {
            get { return editTemplateFolderViewModel; }
            set
            {
                editTemplateFolderViewModel = value;
                OnNotifyPropertyChanged("EditTemplateFolderViewModel");
            }
        }

        /// <summary>
        /// The template shown in the folder editor. CreateFolderCommand checks whether its Path is
        /// non-empty, SaveFile falls back to it when CurrentFolder.Path is null, and SaveChanges
        /// checks whether its Name is non-empty.
        /// </summary>
        public Template CurrentTemplate
        {
            get { return currentTemplate; }
            set
            {
                currentTemplate = value;
                OnNotifyPropertyChanged("CurrentTemplate");
            }
        }

        /// <summary>
        /// The folder loaded by SelectFolder. Its Path is the parent path for new folders and
        /// files, and GetPermissions writes into its Permissions when the folder flag is set.
        /// </summary>
        public Folder CurrentFolder
        {
            get { return currentFolder; }
            set
            {
                currentFolder = value;
                OnNotifyPropertyChanged("CurrentFolder");
            }
        }

        /// <summary>
        /// Add-folder panel flag. When it is false, ValidateNewFolder always passes.
        /// GetTemplatesTree reads it to expand the branch that holds the new folder.
        /// </summary>
        public bool IsAddFolder
        {
            get { return isAddFolder; }
            set
            {
                isAddFolder = value;
                OnNotifyPropertyChanged("IsAddFolder");
            }
        }

        /// <summary>
        /// The document loaded by SelectDocument. SaveDocumentCommand replaces it with the editor's
        /// copy before saving.
        /// </summary>
        public Document CurrentDocument
        {
            get { return currentDocument; }
            set
            {
                currentDocument = value;
                OnNotifyPropertyChanged("CurrentDocument");
            }
        }

        /// <summary>
        /// Set for templates as well as folders, because both use the folder editor. SaveChanges
        /// tells the two apart by checking which one of CurrentFolder.Name and CurrentTemplate.Name
        /// is filled.
        /// </summary>
        public bool IsFolderSelected
        {
            get { return isFolderSelected; }
            set
            {
                isFolderSelected = value;
                OnNotifyPropertyChanged("IsFolderSelected");
            }
        }

        /// <summary>
        /// Loaded from the template in SelectTemplate and written back into it by
        /// SaveTemplateCommand. SelectFolder and SelectDocument reset it to false.
        /// </summary>
        public bool IsApplyRetrospectively
        {
            get { return isApplyRetrospectively; }
            set
            {
                isApplyRetrospectively = value;
                OnNotifyPropertyChanged("IsApplyRetrospectively");
            }
        }

        public bool IsDocumentSelected
        {
            get { return isDocumentSelected; }
            set
            {
                isDocumentSelected = value;
                OnNotifyPropertyChanged("IsDocumentSelected");
            }
        }

        /// <summary>
        /// The default panel flag. It is true at start and is restored by the Delete command of
        /// each add panel, which acts as a cancel button there.
        /// </summary>
        public bool IsDefaultSelected
        {
            get { return isDefaultSelected; }
            set
            {
                isDefaultSelected = value;
                OnNotifyPropertyChanged("IsDefaultSelected");
            }
        }

        /// <summary>
        /// Its CanExecute is Validate, so while the open editor has errors the user cannot move to
        /// another node.
        /// </summary>
        public ICommand ChangeCurrentSelection { get; }

        public ICommand AddFile { get; set; }

        public ICommand ClosedCommand { get; set; }

        /// <summary>
        /// Rebuilt by CreateFolderCommand, CreateTemplateCommand, AddFileCommand and the three
        /// Select methods. The change notification lets the bound button pick up the new command
        /// and its CanExecute.
        /// </summary>
        public ICommand Save
        {
            get { return save; }
            set
            {
                save = value;
                OnNotifyPropertyChanged("Save");
            }
        }
        /// <summary>
        /// Validate sets this to false when the open editor has errors and back to true once it
        /// passes.
        /// </summary>
        public bool IsFocusable
        {
            get { return isFocusable; }
            set
            {
                isFocusable = value;
                OnNotifyPropertyChanged("IsFocusable");
            }
        }

        /// <summary>
        /// In the add panels this returns to the default panel. For an existing item it opens a
        /// confirmation dialog, and the delete runs only after the user confirms.
        /// </summary>
        public ICommand Delete
        {
            get { return delete; }
            set
            {
                delete = value;
                OnNotifyPropertyChanged("Delete");
            }
        }

        public BlockScreenViewModel BlockScreenModel
        {
            get;
            set;
        }

        public ICommand CreateFolder { get; set; }

        public ICommand CreateTemplate { get; set; }

        /// <summary>
        /// Holds only the top-level items, ordered by Title. Children are reached through each
        /// item's Children list.
        /// </summary>
        public ObservableCollection<TemplateTreeItem> TemplateTree
        {
            get { return templateTree; }
            set
            {
                templateTree = value;
                OnNotifyPropertyChanged("TemplateTree");
            }
        }

        public ICommand ClosingCommand { get; set; }
        /// <summary>
        /// One pick-list entry per top-level title. These entries are handed to the folder tag
        /// editor as TemplatePicklistValues.
        /// </summary>
        private List<PickListValue> TemplatePossibleValues
        {
            get;
            set;
        }

        public ICommand ExpandCommand { get; private set; }

        /// <summary>
        /// A single instance is shared with both editors. GetPermissions reads it no matter which
        /// kind of item is being saved.
        /// </summary>
        private readonly UpdatePermissionsViewModel updatePermissionsViewModel;
        /// <summary>
        /// Shared with the folder editor as RequestedTags. SaveFolderCommand and
        /// SaveTemplateCommand copy its DocumentTags.
        /// </summary>
        private readonly RequestedTagsViewModel requestedTagsViewModel;

        private Folder currentFolder;
        private Document currentDocument;
        /// <summary>
        /// Set to true in the closing path after the save attempt, so any later closing request
        /// skips SaveChanges.
        /// </summary>
        private bool canClose;

        /// <summary>
        /// Path of the item just created or copied. GetTemplatesTree expands the top-level item
        /// named by its first segment, and GoToCreatedItem matches it against item paths.
        /// ClearCurrentSelection empties it.
        /// </summary>
        private string pathToSelect;

        /// <summary>
        /// The tree node passed to the last selection. SaveFile and ValidateNewFile look in its
        /// Children for a name clash.
        /// </summary>
        private TemplateTreeItem CurrentSelectionObject;
        private ObservableCollection<TemplateTreeItem> templateTree;
        private object selectedItem;
        private bool isFolderSelected;
        private bool isAddFolder;
        private bool addFileSelected;
        private bool isApplyRetrospectively;
        private bool isDocumentSelected;
        private bool isDefaultSelected;
        private bool isAddTemplateSelected;
        private bool isFocusable;
        private bool isSaveVisible;
        private ICommand save;
        private ICommand delete;
        private string buttonText;
        private string buttonDeleteText;
        /// <summary>
        /// Only true while Copy reloads the tree, so that GetTemplatesTree expands the branch that
        /// holds the copy.
        /// </summary>
        private bool IsCopied;
        /// <summary>
        /// The key passed to the help helper to resolve HelpLink.
        /// </summary>
        public const string HelpNamespace = "TemplateManagement";
        private EditTemplateDocumentViewModel editTemplateDocumentViewModel;
        private EditTemplateFolderViewModel editTemplateFolderViewModel;

        /// <summary>
        /// Stores the services and child view models, and starts in the default panel. It shares
        /// one permissions editor between both editors, creates the fixed commands and then loads
        /// the data in the background. The busy flags are cleared only when that load ends.
        /// </summary>
        public TemplateManagerViewModel(IDialogsService dialogsService
            , ICommandProvider commandProvider
            , IMessageHub messageHub
            , ITemplateService templateService
            , ITagsService tagsService
            , CreateNewTemplateViewModel createNewTemplateViewModel
            , ChooseDocumentViewModel chooseDocument
            , AddFolderToTemplateViewModel addFolderToTemplateViewModel
            , FolderColumnsControlViewModel folderColumnsControl
            , IFoldersService foldersService
            , RequestedTagsViewModel requestedTagsViewModel
            , UpdatePermissionsViewModel updatePermissionsViewModel
            , EditTemplateFolderViewModel editTemplateFolderViewModel
            , EditTemplateDocumentViewModel editTemplateDocumentViewModel
            , BlockScreenViewModel blockScreenModel
            , SpinnerViewModel spinnerModel
            , HelpHelper helpHelper)
        {
            this.templateService = templateService;
            this.updatePermissionsViewModel = updatePermissionsViewModel;
            this.requestedTagsViewModel = requestedTagsViewModel;
            this.tagsService = tagsService;
            this.dialogsService = dialogsService;
            this.foldersService = foldersService;
            this.commandProvider = commandProvider;

            CreateNewTemplateViewModel = createNewTemplateViewModel;
            AddFolderToTemplateViewModel = addFolderToTemplateViewModel;
            BlockScreenModel = blockScreenModel;
            SpinnerModel = spinnerModel;
            ChooseDocument = chooseDocument;


            IsAddTemplateSelected = false;
            IsDefaultSelected = true;
            IsAddFolder = false;
            IsFolderSelected = false;
            IsApplyRetrospectively = false;
            IsDocumentSelected = false;
            IsFocusable = true;

            IsSaveVisible = false;

            EditTemplateDocumentViewModel = editTemplateDocumentViewModel;
            // Both editors get the same UpdatePermissionsViewModel instance, so permission edits
            // made in either one land where GetPermissions reads them.
            EditTemplateDocumentViewModel.UpdatePermissionsViewModel = updatePermissionsViewModel;

            EditTemplateFolderViewModel = editTemplateFolderViewModel;
            EditTemplateFolderViewModel.UpdatePermissionsViewModel = updatePermissionsViewModel;
            EditTemplateFolderViewModel.RequestedTags = requestedTagsViewModel;
            EditTemplateFolderViewModel.FolderColumnsControl = folderColumnsControl;
            // CurrentFolder and CurrentDocument start as empty objects. CurrentTemplate gets an
            // empty Template only once GetTemplatesTree has run.
            CurrentFolder = new Folder();
            CurrentDocument = new Document();

            // Only sets IsExpanded. Collapsing is left to the tree control.
            ExpandCommand = commandProvider.CreateRelayCommand(o => Expand(o));

            AddFile = commandProvider.CreateRelayCommand(a => AddFileCommand());

            HelpLink = helpHelper.GetHelpLink(HelpNamespace);

            // Enabled only while Validate passes. On execute, the pending edits are saved before
            // the new node is loaded.
            ChangeCurrentSelection = commandProvider.CreateRelayCommand(
                v => Validate(),
                async a =>
                    {
                        await ChangeSelection(a);
                    });

            CreateTemplate = commandProvider.CreateRelayCommand(a => CreateTemplateCommand());
            CreateFolder = commandProvider.CreateRelayCommand(e => CreateFolderCommand());

            // The argument is the window's CancelEventArgs. When the open editor is invalid, the
            // user chooses between staying, which sets Cancel to true, and closing without saving,
            // which sets it to false. When the editor is valid, pending changes are saved once
            // before the close continues.
            ClosingCommand = commandProvider.CreateRelayCommand(
                async a =>
                    {
                        if (!Validate())
                        {
                            dialogsService.Confirmation(new ConfirmationParameters
                                                            {
                                                                ButtonCloseText = CoreTerms.Common_Button_Close,
                                                                ButtonText = CoreTerms.TemplateManager_Button_ColseAndLose,
                                                                CancelCallback = () => CancelClosing((CancelEventArgs)a),
                                                                ConfirmCallback = () => ContinueClosing((CancelEventArgs)a),
                                                                Text = CoreTerms.TemplateManager_Text_TemplateInvalid,
                                                                Title = CoreTerms.TemplateManager_Title_TemplateInvalid
                                                            });
                        }
                        else
                        {
                            // canClose limits the save to the first closing attempt. If
                            // SaveChanges throws, the dialog is closed through the dialogs
                            // service, and the finally block still marks it closable.
                            if (!canClose)
                            {
                                try
                                {
                                    await SaveChanges();
                                }
                                catch
                                {
                                    dialogsService.CloseDialog(this);
                                }
                                finally
                                {
                                    canClose = true;
                                    ContinueClosing((CancelEventArgs)a);
                                }
                            }

                            ContinueClosing((CancelEventArgs)a);
                        }
                    });

            // After the user confirms, TemplateChangesCanceled is published on the message hub and
            // the dialog is closed without calling SaveChanges.
            CancelChanges = commandProvider.CreateRelayCommand(a =>
            {
                dialogsService.Confirmation(new ConfirmationParameters
                {
                    ButtonCloseText = CoreTerms.Common_Button_Close,
                    ButtonText = CoreTerms.TemplateManager_Button_ColseAndLose,
                    ConfirmCallback = () =>
                     {
                         messageHub.Publish(new CommonChangeRequest
                                                { Action = CommonAction.TemplateChangesCanceled });
                         dialogsService.CloseDialog(this);
                     },
                    Text = CoreTerms.TemplateManager_Text_DiscardChanged,
                    Title = CoreTerms.TemplateManager_Title_CancelChanges
                });

            });

            // Loading runs off the calling thread and in order: the tree first, then the tag list
            // for the folder tag editor. A failure is reported through the message hub, and the
            // busy flags are cleared so the dialog stays usable.
            Task.Run(
                async () =>
                {
                    try
                    {
                        await GetTemplatesTree();
                        await LoadAllTags();
                    }
                    catch (Exception e)
                    {
                        messageHub.Publish(new ErrorMessage { Exception = e });
                    }
                    finally
                    {
                        BlockScreenModel.IsBusy = false;
                        SpinnerModel.IsBusy = false;
                    }
                });
        }

        /// <summary>
        /// CanExecute for the add-folder Save. It passes outside add-folder mode and fails for an
        /// empty name or when the selected item already has a folder child with that name. The
        /// comparison is ordinal and case-sensitive: with a child folder named Docs, typing Docs
        /// fails and typing docs passes.
        /// </summary>
        private bool ValidateNewFolder()
        {
            if (!IsAddFolder)
            {
                return true;
            }

            if (string.IsNullOrEmpty(AddFolderToTemplateViewModel.NewFolderName))
            {
                return false;
            }

            var item = SelectedItem as TemplateTreeItem;

            if (item?.Children != null && item.Children.Any(i => i.Type == TemplateItemType.Folder
                                                                 && i.Name == AddFolderToTemplateViewModel.NewFolderName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// CanExecute for the add-file Save. It needs a non-empty FileName and fails when a child
        /// of the selected node has exactly that Title.
        /// </summary>
        private bool ValidateNewFile()
        {
            if (!AddFileSelected)
            {
                return true;
            }

            if (string.IsNullOrEmpty(ChooseDocument.FileName))
            {
                return false;
            }

            var fileAlreadyExist = false;

            // CurrentSelectionObject is null until a tree item is selected, and again after a
            // delete. Children may be null for leaf items.
            if (CurrentSelectionObject?.Children != null)
            {
                fileAlreadyExist = CurrentSelectionObject.Children.Any(child => child.Title.Equals(ChooseDocument.FileName));
            }

            return !fileAlreadyExist;
        }

        /// <summary>
        /// Anything that is not a TemplateTreeItem is ignored.
        /// </summary>
        private void Expand(object o)
        {
            var item = o as TemplateTreeItem;
            if (item != null)
            {
                item.IsExpanded = true;
            }
        }

        /// <summary>
        /// Clearing Cancel on the window's closing arguments lets the close go ahead.
        /// </summary>
        private void ContinueClosing(CancelEventArgs a)
        {
            a.Cancel = false;
        }

        /// <summary>
        /// Setting Cancel keeps the dialog open, so the user can correct the invalid editor.
        /// </summary>
        private void CancelClosing(CancelEventArgs a)
        {
            a.Cancel = true;
        }

        /// <summary>
        /// Switches to the add-folder panel. Delete here only returns to the default panel. Save is
        /// assigned up to three times: first a disabled placeholder, then a folder-based command
        /// when CurrentFolder has a Path, then a template-based one when CurrentTemplate has a
        /// Path. The last assignment wins.
        /// </summary>
        private void CreateFolderCommand()
        {
            IsAddFolder = true;
            IsAddTemplateSelected = false;
            IsDefaultSelected = false;
            AddFileSelected = false;
            IsFolderSelected = false;
            IsDocumentSelected = false;
            IsSaveVisible = true;

            ButtonText = CoreTerms.TemplateManager_Button_AddFolder;
            ButtonDeleteText = CoreTerms.Common_Button_Cancel;
            // Clearing the name means ValidateNewFolder fails until something is typed, so no
            // earlier input carries over.
            AddFolderToTemplateViewModel.NewFolderName = "";

            Delete = commandProvider.CreateRelayCommand(
            e =>
            {
                IsAddTemplateSelected = false;
                AddFileSelected = false;
                IsAddFolder = false;
                IsDefaultSelected = true;
                IsFolderSelected = false;
                IsDocumentSelected = false;

            });


            // With neither a folder nor a template selected there is nowhere to add the folder,
            // so Save stays disabled instead of keeping the previous panel's command.
            Save = commandProvider.CreateRelayCommand(e => false, e => { });

            // Treats CurrentFolder.Path as ending in a slash, as the folder paths built in this
            // class do. A parent of Tpl/Docs/ and the name New give Tpl/Docs/New/.
            if (!string.IsNullOrEmpty(CurrentFolder.Path))
            {
                Save = commandProvider.CreateRelayCommand(
                e => ValidateNewFolder(),
                async a =>
                {
                    BlockScreenModel.IsBusy = true;
                    SpinnerModel.IsBusy = true;

                    try
                    {
                        // The new folder gets the service's default column descriptors. Its name
                        // is passed again as the second argument.
                        await templateService.SaveFolder(
                            new Folder
                            {
                                Name = AddFolderToTemplateViewModel.NewFolderName,
                                Path = $"{CurrentFolder.Path}{AddFolderToTemplateViewModel.NewFolderName}/",
                                Columns = await foldersService.DefaultColumnDescriptors()
                            },
                            AddFolderToTemplateViewModel.NewFolderName);

                        // Set before the reload so that GetTemplatesTree can expand the branch and
                        // GoToCreatedItem can find the new folder.
                        pathToSelect = $"{CurrentFolder.Path}{AddFolderToTemplateViewModel.NewFolderName}/";
                        await GetTemplatesTree();
                    }
                    finally
                    {
                        // Runs in finally, so the busy flags are always cleared and selection of
                        // pathToSelect is attempted even when the save throws.
                        GoToCreatedItem(TemplateTree);
                        BlockScreenModel.IsBusy = false;
                        SpinnerModel.IsBusy = false;
                    }
                });
            }

            // Template paths have no trailing slash, so a separator is inserted: template Tpl and
            // name New give Tpl/New/. Here pathToSelect has no trailing slash, which
            // GoToCreatedItem handles by also trying the path with a slash appended.
            if (!string.IsNullOrEmpty(CurrentTemplate.Path))
            {
                Save = commandProvider.CreateRelayCommand(
                e => ValidateNewFolder(),
                async a =>
                {
                    BlockScreenModel.IsBusy = true;
                    SpinnerModel.IsBusy = true;

                    try
                    {
                        await templateService.SaveFolder(
                            new Folder
                            {
                                Name = AddFolderToTemplateViewModel.NewFolderName,
                                Path = $"{CurrentTemplate.Path}/{AddFolderToTemplateViewModel.NewFolderName}/",
                                Columns = await foldersService.DefaultColumnDescriptors()
                            },
                            AddFolderToTemplateViewModel.NewFolderName);

                        pathToSelect = $"{CurrentTemplate.Path}/{AddFolderToTemplateViewModel.NewFolderName}";
                        await GetTemplatesTree();
                    }
                    finally
                    {
                        GoToCreatedItem(TemplateTree);
                        BlockScreenModel.IsBusy = false;
                        SpinnerModel.IsBusy = false;
                    }
                });
            }


        }

        /// <summary>
        /// Switches to the add-template panel. Save is enabled once a name is entered. It creates
        /// the template from the name and CreateNewTemplateViewModel.CurrentTemplate and then
        /// reloads the tree.
        /// </summary>
        private void CreateTemplateCommand()
        {
            // The list starts with an empty string, followed by each top-level title in tree
            // order.
            var names = new List<string> { "" };
            foreach (var item in TemplateTree)
            {
                names.Add(item.Title);
            }

            CreateNewTemplateViewModel.TemplatesList = names;
            CreateNewTemplateViewModel.TemplateName = "";
            IsAddTemplateSelected = true;
            AddFileSelected = false;
            IsDefaultSelected = false;
            IsAddFolder = false;
            IsFolderSelected = false;

            IsDocumentSelected = false;
            IsSaveVisible = true;

            ButtonText = CoreTerms.TemplateManager_Button_AddTemplate;
            ButtonDeleteText = CoreTerms.Common_Button_Cancel;

            // In this panel the Delete button works as cancel: it restores the default panel and
            // leaves the service untouched.
            Delete = commandProvider.CreateRelayCommand(
            e =>
            {
                IsAddTemplateSelected = false;
                AddFileSelected = false;
                IsAddFolder = false;
                IsFolderSelected = false;
                IsDefaultSelected = true;
                IsDocumentSelected = false;

            });


            Save = commandProvider.CreateRelayCommand(
            e => !string.IsNullOrEmpty(CreateNewTemplateViewModel.TemplateName),
                async e =>
                {
                    BlockScreenModel.IsBusy = true;
                    SpinnerModel.IsBusy = true;

                    try
                    {
                        await templateService.Create(CreateNewTemplateViewModel.TemplateName, CreateNewTemplateViewModel.CurrentTemplate);


                        // IsAddTemplateSelected is still true during this reload. If a tree was
                        // already loaded, GetTemplatesTree selects the top-level item whose title
                        // equals the new name.
                        await GetTemplatesTree();
                    }
                    finally
                    {
                        BlockScreenModel.IsBusy = false;
                        SpinnerModel.IsBusy = false;
                    }
                });

        }

        /// <summary>
        /// Switches to the add-file panel. Save is enabled by ValidateNewFile and calls SaveFile
        /// without awaiting it.
        /// </summary>
        private void AddFileCommand()
        {
            AddFileSelected = true;
            IsFolderSelected = false;
            IsAddTemplateSelected = false;
            IsAddFolder = false;
            IsDefaultSelected = false;
            IsDocumentSelected = false;
            ButtonText = CoreTerms.TemplateManager_Button_AddFile;

            // Clearing the name means ValidateNewFile fails until a file is picked.
            ChooseDocument.FileName = "";
            IsSaveVisible = true;

            ButtonDeleteText = CoreTerms.Common_Button_Cancel;

            Delete = commandProvider.CreateRelayCommand(
                a =>
                {
                    AddFileSelected = false;
                    IsAddFolder = false;
                    IsFolderSelected = false;
                    IsDefaultSelected = true;
                    IsAddTemplateSelected = false;
                    IsDocumentSelected = false;
                });

            Save = commandProvider.CreateRelayCommand(
                a => ValidateNewFile(),
                a => SaveFile());
        }

        /// <summary>
        /// Saves the picked file under the selected folder, or under the selected template when
        /// CurrentFolder.Path is null. If a child of the selected node already has the chosen
        /// FileName, an information dialog is shown and nothing is saved. When no source was
        /// picked, or neither path is set, nothing happens.
        /// </summary>
        public async void SaveFile()
        {
            // The same lookup ValidateNewFile does, repeated at save time. A match sends execution
            // to the information-dialog branch.
            TemplateTreeItem existingChild = null;

            if (CurrentSelectionObject?.Children != null)
            {
                existingChild = CurrentSelectionObject.Children.FirstOrDefault(child => child.Title.Equals(ChooseDocument.FileName));
            }

            if (ChooseDocument.SourceName != null)
            {
                if (CurrentFolder.Path != null)
                {
                    try
                    {
                        BlockScreenModel.IsBusy = true;
                        SpinnerModel.IsBusy = true;

                        if (existingChild != null)
                        {
                            dialogsService.Information(new InformationParameters
                            {
                                ButtonText = CoreTerms.Common_Button_OK,
                                Title = CoreTerms.TemplateManager_Title_FileExists,
                                Text = CoreTerms.TemplateManager_Title_FileExists
                            });
                        }
                        else
                        {
                            // The stored Name and Path come from the source file's name, while the
                            // chosen FileName is passed separately and is also used for
                            // pathToSelect. For example, folder Tpl/Docs/ and source a.docx give
                            // the path Tpl/Docs/a.docx.
                            await templateService.SaveDocument(
                                new Document
                                {
                                    Name = ChooseDocument.SourceName.Name,
                                    Path = $"{CurrentFolder.Path}{ChooseDocument.SourceName.Name}",
                                    Source = ChooseDocument.SourceName.Path.ToString()
                                },
                                ChooseDocument.FileName,
                                false);
                            pathToSelect = $"{CurrentFolder.Path}{ChooseDocument.FileName}";
                            await GetTemplatesTree();
                        }
                    }
                    finally
                    {
                        // Only a file that was actually saved gets selected. On a name clash the
                        // current selection stays as it was.
                        if (existingChild == null)
                        {
                            GoToCreatedItem(TemplateTree);
                        }

                        BlockScreenModel.IsBusy = false;
                        SpinnerModel.IsBusy = false;
                    }
                }
                else if (CurrentTemplate.Path != null)
                {
                    // Template branch. A slash is inserted between the template path and the file
                    // name: template Tpl and a.docx give Tpl/a.docx.
                    try
                    {
                        if (existingChild != null)
                        {
                            dialogsService.Information(new InformationParameters
                            {
                                ButtonText = CoreTerms.Common_Button_OK,
                                Title = CoreTerms.TemplateManager_Title_FileExists,
                                Text = CoreTerms.TemplateManager_Title_FileExists
                            });
                        }
                        else
                        {
                            await templateService.SaveDocument(
                                new Document
                                {
                                    Name = ChooseDocument.SourceName.Name,
                                    Path = $"{CurrentTemplate.Path}/{ChooseDocument.SourceName.Name}",
                                    Source = ChooseDocument.SourceName.Path.ToString()
                                },
                                ChooseDocument.FileName,
                                false);
                            pathToSelect = $"{CurrentTemplate.Path}/{ChooseDocument.FileName}";
                            await GetTemplatesTree();
                        }
                    }
                    finally
                    {
                        if (existingChild == null)
                        {
                            GoToCreatedItem(TemplateTree);
                        }

                        BlockScreenModel.IsBusy = false;
                        SpinnerModel.IsBusy = false;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the folder editor's state into CurrentFolder and saves it. Tag values,
        /// permissions, column order and requested tags are all gathered first. The tree is
        /// reloaded only when the name in the editor differs from the folder's Name.
        /// </summary>
        private async Task SaveFolderCommand()
        {
            CurrentFolder = EditTemplateFolderViewModel.CurrentFolder;
            // Pick-list tags store the chosen PickValue and all other tags store Value. For
            // example, a text tag with Value 2024 and a pick-list tag with PickValue Draft become
            // two TagValue entries carrying those strings.
            CurrentFolder.TagValues = EditTemplateFolderViewModel.FolderTagValuesControl.Tags.Select(t =>
            {
                if (!t.IsPickList)
                {
                    return new TagValue { Id = t.Id, Value = t.Value };
                }

                return new TagValue { Id = t.Id, Value = t.PickValue };
            }).ToList();

            // Writes the permissions editor's choices into CurrentFolder.Permissions. The flag
            // arguments select the folder branch.
            GetPermissions(updatePermissionsViewModel, false, false, true);
            // Each column in its edited order is looked up by Id in InitialFolderColumns, so the
            // saved list keeps the user's order but holds the initial column objects. An Id that
            // is missing from that list yields a null entry.
            CurrentFolder.Columns = EditTemplateFolderViewModel.FolderColumnsControl.Columns
                .Select(c => EditTemplateFolderViewModel.FolderColumnsControl.InitialFolderColumns
                    .FirstOrDefault(ic => ic.Id == c.Id)).ToList();
            CurrentFolder.RequestedTags = requestedTagsViewModel.DocumentTags.ToList();

            try
            {
                BlockScreenModel.IsBusy = true;
                SpinnerModel.IsBusy = true;

                // CurrentFolderName is the name typed in the editor. When it is empty, the
                // folder's own Name is passed instead.
                if (!string.IsNullOrEmpty(EditTemplateFolderViewModel.CurrentFolderName))
                {
                    await templateService.SaveFolder(CurrentFolder, EditTemplateFolderViewModel.CurrentFolderName);
                }
                else
                {
                    await templateService.SaveFolder(CurrentFolder, CurrentFolder.Name);
                }
            }
            finally
            {
                // A rename changes what the tree shows, so it is reloaded. Other edits leave the
                // tree untouched.
                if (!string.IsNullOrEmpty(EditTemplateFolderViewModel.CurrentFolderName) &&
                    EditTemplateFolderViewModel.CurrentFolderName != CurrentFolder.Name)
                {
                    await GetTemplatesTree();
                }

                BlockScreenModel.IsBusy = false;
                SpinnerModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Uses the same gathering steps as SaveFolderCommand, applied to the template held by the
        /// folder editor, plus the ApplyRetrospectively flag. It is saved with
        /// templateService.Save, and the tree is not reloaded.
        /// </summary>
        private async Task SaveTemplateCommand()
        {
            CurrentTemplate = EditTemplateFolderViewModel.CurrentTemplate;
            CurrentTemplate.ApplyRetrospectively = IsApplyRetrospectively;

            CurrentTemplate.TagValues = EditTemplateFolderViewModel.FolderTagValuesControl.Tags.Select(t =>
            {
                if (!t.IsPickList)
                {
                    return new TagValue { Id = t.Id, Value = t.Value };
                }

                return new TagValue { Id = t.Id, Value = t.PickValue };
            }).ToList();


            // The template flag selects CurrentTemplate.Permissions as the target, and its
            // permission path is set to the template's Path.
            GetPermissions(updatePermissionsViewModel, false, true, false);

            CurrentTemplate.Columns = EditTemplateFolderViewModel.FolderColumnsControl.Columns
                .Select(c => EditTemplateFolderViewModel.FolderColumnsControl.InitialFolderColumns
                    .FirstOrDefault(ic => ic.Id == c.Id)).ToList();
            CurrentTemplate.RequestedTags = requestedTagsViewModel.DocumentTags.ToList();

            try
            {
                BlockScreenModel.IsBusy = true;
                SpinnerModel.IsBusy = true;

                await templateService.Save(CurrentTemplate);
            }
            finally
            {
                BlockScreenModel.IsBusy = false;
                SpinnerModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Nothing is saved when the editor's document has no Name. When a differing name was typed
        /// it is passed to SaveDocument, otherwise the current Name is passed. The last argument is
        /// true here, while new and copied files pass false.
        /// </summary>
        private async Task SaveDocumentCommand()
        {
            CurrentDocument = EditTemplateDocumentViewModel.CurrentDocument;
            if (CurrentDocument.Name != null)
            {
                CurrentDocument.TagValues = EditTemplateDocumentViewModel.UpdateTagValuesViewModel.Tags.Select(t =>
                {
                    if (!t.IsPickList)
                    {
                        return new TagValue { Id = t.Id, Value = t.Value };
                    }

                    return new TagValue { Id = t.Id, Value = t.PickValue };
                }).ToList();

                GetPermissions(updatePermissionsViewModel, true, false, false);

                try
                {
                    BlockScreenModel.IsBusy = true;
                    SpinnerModel.IsBusy = true;

                    var currentDocumentName = EditTemplateDocumentViewModel.CurrentDocumentName;

                    if (!string.IsNullOrEmpty(currentDocumentName) &&
                        !currentDocumentName.Equals(CurrentDocument.Name))
                    {
                        await templateService.SaveDocument(CurrentDocument, currentDocumentName, true);
                    }
                    else
                    {
                        await templateService.SaveDocument(CurrentDocument, CurrentDocument.Name, true);
                    }
                }
                finally
                {
                    // A rename changes what the tree shows, so it is reloaded. Other edits leave
                    // it as it is.
                    if (EditTemplateDocumentViewModel.CurrentDocumentName != CurrentDocument.Name &&
                        !string.IsNullOrEmpty(EditTemplateDocumentViewModel.CurrentDocumentName))
                    {
                        await GetTemplatesTree();
                    }

                    BlockScreenModel.IsBusy = false;
                    SpinnerModel.IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Deletes by path, clears every editor, reloads the tree and then sets SelectedItem to the
        /// first top-level item.
        /// </summary>
        private async Task DeleteFolderCommand()
        {
            try
            {
                BlockScreenModel.IsBusy = true;
                SpinnerModel.IsBusy = true;

                await templateService.Delete($"{CurrentFolder.Path}");
                ClearCurrentSelection();
                await GetTemplatesTree();
                SelectedItem = TemplateTree[0];
                SetSelectedItem(TemplateTree);
            }
            finally
            {
                BlockScreenModel.IsBusy = false;
                SpinnerModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Same sequence as the folder delete. FirstOrDefault leaves SelectedItem null when no
        /// templates remain.
        /// </summary>
        private async Task DeleteTemplateCommand()
        {
            try
            {
                BlockScreenModel.IsBusy = true;
                SpinnerModel.IsBusy = true;

                await templateService.Delete($"{CurrentTemplate.Path}");

                ClearCurrentSelection();
                await GetTemplatesTree();
                SelectedItem = TemplateTree.FirstOrDefault();
                SetSelectedItem(TemplateTree);
            }
            finally
            {
                BlockScreenModel.IsBusy = false;
                SpinnerModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Returns true when the visible editor has no errors. An editor's Validate returning true
        /// counts as a failure, the same as any HasErrors flag being set. In the add-folder,
        /// add-file and default panels neither check applies, so it passes. IsFocusable is set to
        /// match the result.
        /// </summary>
        private bool Validate()
        {
            if (IsAddTemplateSelected || IsFolderSelected)
            {
                if (EditTemplateFolderViewModel.Validate()
                    || EditTemplateFolderViewModel.FolderColumnsControl.HasErrors
                    || EditTemplateFolderViewModel.UpdatePermissionsViewModel.HasErrors
                    || EditTemplateFolderViewModel.RequestedTags
                        .HasErrors)
                {
                    IsFocusable = false;
                    return false;
                }
            }

            if (IsDocumentSelected && EditTemplateDocumentViewModel.Validate())
            {
                IsFocusable = false;
                return false;
            }
            IsFocusable = true;
            return true;
        }

        /// <summary>
        /// Same sequence as the folder delete, using the document's Path.
        /// </summary>
        private async Task DeleteDocumentCommand()
        {
            try
            {
                BlockScreenModel.IsBusy = true;
                SpinnerModel.IsBusy = true;

                await templateService.Delete($"{CurrentDocument.Path}");
                ClearCurrentSelection();
                await GetTemplatesTree();
                SelectedItem = TemplateTree[0];
                SetSelectedItem(TemplateTree);
            }
            finally
            {
                BlockScreenModel.IsBusy = false;
                SpinnerModel.IsBusy = false;
            }
        }

        /// <summary>
        /// Resets both editors and the current folder, document and template to empty objects, and
        /// clears pathToSelect. ChangeSelection calls it only after SaveChanges, so edits are saved
        /// before they are dropped.
        /// </summary>
        private void ClearCurrentSelection()
        {
            EditTemplateFolderViewModel.FolderTagValuesControl.Tags.Clear();
            EditTemplateFolderViewModel.CurrentFolderName = "";
            AddFolderToTemplateViewModel.NewFolderName = "";
            EditTemplateFolderViewModel.CurrentFolder = new Folder();
            EditTemplateDocumentViewModel.CurrentDocumentName = "";
            EditTemplateDocumentViewModel.CurrentDocument = new Document();
            pathToSelect = "";
            CurrentFolder = new Folder();
            CurrentDocument = new Document();
            CurrentTemplate = new Template();
           
        }

        /// <summary>
        /// Loads the top-level items from the template service, ordered by Title. On the first load
        /// the list is used directly. Later loads carry the expanded state over through
        /// CompareTrees, expand the branch of pathToSelect after an add or copy, and select a newly
        /// created template. Afterwards the template pick-list values are refreshed.
        /// </summary>
        private async Task GetTemplatesTree()
        {
            BlockScreenModel.IsBusy = true;
            SpinnerModel.IsBusy = true;

            var newTree = new ObservableCollection<TemplateTreeItem>((await templateService.List())
                                            ?.Select(i => new TemplateTreeItem(i))
                                            .OrderBy(t => t.Title));

            // CurrentFolder and CurrentTemplate become empty objects, so callers that need them
            // after a reload have to reselect an item.
            CurrentFolder = new Folder();
            CurrentTemplate = new Template();

            if (TemplateTree == null)
            {
                TemplateTree = newTree;
            }
            else
            {
                var orderedTree = CompareTrees(TemplateTree, newTree);
                if (IsAddFolder || AddFileSelected || IsCopied)
                {
                    // Only the first segment is used. For example, pathToSelect Tpl/Docs/New/
                    // splits into Tpl first, so the top-level item titled Tpl is expanded.
                    var item = orderedTree.FirstOrDefault(t => t.Title.Equals(pathToSelect.Split('/')[0]));
                    if (item != null)
                    {
                        item.IsExpanded = true;
                        // Putting the item back at its own index raises a Replace notification on
                        // the collection.
                        orderedTree[orderedTree.IndexOf(item)] = item;
                    }
                }

                // Finds the new template by the title typed in the create panel, marks it selected
                // and loads it through SetSelectedItem.
                if (IsAddTemplateSelected)
                {
                    var item = orderedTree.FirstOrDefault(t => t.Title.Equals(CreateNewTemplateViewModel.TemplateName));
                    if (item != null)
                    {
                        item.IsSelected = true;
                        orderedTree[orderedTree.IndexOf(item)] = item;
                        SetSelectedItem(item);
                    }
                }

                var sorted = orderedTree.OrderBy(t => t.Title);
                TemplateTree = new ObservableCollection<TemplateTreeItem>(sorted);

                OnNotifyPropertyChanged("TemplateTree");
            }

            // Refreshed after every load, because the set of top-level templates may have changed.
            SetTemplatePossibleValuesForTemplateTags();

            SpinnerModel.IsBusy = false;
            BlockScreenModel.IsBusy = false;
        }

        /// <summary>
        /// Each top-level title becomes one entry whose Title and Value are equal. Titles A and B
        /// give the entries A/A and B/B. With no tree, an empty list is used.
        /// </summary>
        private void SetTemplatePossibleValuesForTemplateTags()
        {
            TemplatePossibleValues = TemplateTree?.Select(
                        t => new PickListValue
                            {
                                Title = t.Title,
                                Value = t.Title
                            }).ToList()
                    ?? new List<PickListValue>();

            EditTemplateFolderViewModel.FolderTagValuesControl.TemplatePicklistValues = TemplatePossibleValues;
        }

        /// <summary>
        /// Fetches every tag once and hands the same list to both the folder and the document tag
        /// editors.
        /// </summary>
        private async Task LoadAllTags()
        {
            EditTemplateFolderViewModel.FolderTagValuesControl.AllTags = await tagsService.AllTags();
            EditTemplateDocumentViewModel.UpdateTagValuesViewModel.AllTags = EditTemplateFolderViewModel.FolderTagValuesControl.AllTags;
        }

        /// <summary>
        /// Shows the folder editor for an existing folder. Save and Delete are bound before the
        /// folder is loaded. Delete's CanExecute reads CurrentFolder.Path whenever it is checked,
        /// so it stays disabled until the load completes. The tree item's Name replaces the loaded
        /// folder's Name.
        /// </summary>
        private async Task SelectFolder(TemplateItem item)
        {
            IsFolderSelected = true;
            IsSaveVisible = false;
            IsDocumentSelected = false;
            IsDefaultSelected = false;
            AddFileSelected = false;
            IsAddTemplateSelected = false;
            IsAddFolder = false;
            IsApplyRetrospectively = false;


            ButtonText = CoreTerms.Common_Button_SaveFolder;
            ButtonDeleteText = CoreTerms.Common_Button_DeleteFolder;

            Save = commandProvider.CreateRelayCommand(
                v => Validate(),
                async o =>
                {
                    await SaveFolderCommand();
                });

            // The loaded folder is handed to the editor, and SaveFolderCommand later reads it back
            // from there.
            CurrentFolder = await templateService.LoadFolder(item.Path);
            CurrentFolder.Name = item.Name;

            Delete = commandProvider.CreateRelayCommand(
                e => CurrentFolder.Path != null,
                e =>
                {
                    // The folder is deleted only from the confirmation callback, after the user
                    // agrees.
                    dialogsService.Open(Models.Dialog.Confirmation,
                        new ConfirmationParameters
                        {
                            Title = CoreTerms.Common_Button_DeleteFolder,
                            Text = CoreTerms.TemplateManager_Text_DeleteFolder,
                            ConfirmCallback = async () =>
                            {
                                await DeleteFolderCommand();
                            }
                        });
                });

            EditTemplateFolderViewModel.CurrentFolder = CurrentFolder;
        }

        /// <summary>
        /// Templates use the folder editor, so IsFolderSelected is set. The template is loaded by
        /// the item's Title, and ApplyRetrospectively is taken from it.
        /// </summary>
        private async Task SelectTemplate(TemplateTreeItem item)
        {
            IsFolderSelected = true;
            IsSaveVisible = false;
            IsDocumentSelected = false;
            IsDefaultSelected = false;
            IsAddTemplateSelected = false;
            AddFileSelected = false;
            IsAddFolder = false;
            SelectedItem = item;

            ButtonText = CoreTerms.TemplateManager_Button_SaveTemplate;
            ButtonDeleteText = CoreTerms.TemplateManager_Button_DeleteTemplate;
            CurrentTemplate = await templateService.Load(item.Title);
            IsApplyRetrospectively = CurrentTemplate.ApplyRetrospectively;


            Save = commandProvider.CreateRelayCommand(
                v => Validate(),
                async o =>
                {
                    await SaveTemplateCommand();
                });

            Delete = commandProvider.CreateRelayCommand(
                e => CurrentTemplate.Path != null,
                e =>
                    {
                        dialogsService.Open(Models.Dialog.Confirmation,
                            new ConfirmationParameters
                            {
                                Title = CoreTerms.TemplateManager_Button_DeleteTemplate,
                                Text = CoreTerms.TemplateManager_Text_DeleteTemplate,
                                ConfirmCallback = async () =>
                                {
                                    await DeleteTemplateCommand();

                                }
                            });
                    });

            // Setting Name means SaveChanges sees a filled CurrentTemplate.Name and saves this
            // item as a template.
            CurrentTemplate.Name = item.Title;
            EditTemplateFolderViewModel.CurrentTemplate = CurrentTemplate;
        }

        /// <summary>
        /// Searches the tree depth first for the item whose Path equals pathToSelect, either as it
        /// is or with a slash appended. For example, pathToSelect Tpl/New matches an item with path
        /// Tpl/New/. Any item with children whose path occurs inside pathToSelect is expanded on
        /// the way down. A match is selected and loaded, and the return ends the loop at that
        /// level.
        /// </summary>
        private void GoToCreatedItem(ObservableCollection<TemplateTreeItem> newTree)
        {
            foreach (var item in newTree)
            {
                if (pathToSelect.Equals(item.Path) || (pathToSelect + "/").Equals(item.Path))
                {
                    item.IsSelected = true;
                    OnNotifyPropertyChanged("TemplateTree");
                    SetSelectedItem(item);
                    return;
                }

                if (item.Children != null && pathToSelect.Contains(item.Path))
                {
                    item.IsExpanded = true;
                    GoToCreatedItem(new ObservableCollection<TemplateTreeItem>(item.Children));
                }
            }
        }

        /// <summary>
        /// Loads a tree item into the editors without saving pending edits first, unlike
        /// ChangeSelection. Because it is async void, callers carry on before the load finishes. An
        /// item of an unknown type throws ArgumentOutOfRangeException.
        /// </summary>
        private async void SetSelectedItem(object treeItem)
        {
            BlockScreenModel.IsBusy = true;
            SpinnerModel.IsBusy = true;

            CurrentSelectionObject = treeItem as TemplateTreeItem;
            if (treeItem is TemplateTreeItem item)
            {
                switch (item.Type)
                {
                    case TemplateItemType.Folder:
                        await SelectFolder(item);
                        break;
                    case TemplateItemType.Template:
                        await SelectTemplate(item);
                        break;
                    case TemplateItemType.Document:
                        await SelectDocument(item);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            SpinnerModel.IsBusy = false;
            BlockScreenModel.IsBusy = false;
        }

        /// <summary>
        /// Walks the old and new trees side by side by index, copying IsExpanded from old folders
        /// and templates to the node at the same index in the new tree. Nodes are paired by
        /// position, not by path. The recursive calls wrap the children in new collections that
        /// hold the same item objects, so the flags land on the new tree. For example, old A
        /// (expanded) and B, with new A', B' and C', leave A' expanded.
        /// </summary>
        private ObservableCollection<TemplateTreeItem> CompareTrees(ObservableCollection<TemplateTreeItem> oldTree, ObservableCollection<TemplateTreeItem> newTree)
        {
            var i = 0;
            foreach (var item in oldTree)
            {
                if (item.Children != null)
                    if (i < newTree.Count)
                    {
                        if (item.Type == TemplateItemType.Folder || item.Type == TemplateItemType.Template)
                        {
                            if (item.IsExpanded)
                            {
                                newTree[i].IsExpanded = true;
                            }
                        }

                        // The walk stops at the first new node without children and returns the
                        // new tree as it stands.
                        if (newTree[i].Children == null)
                        {
                            return newTree;
                        }

                        CompareTrees(new ObservableCollection<TemplateTreeItem>(item.Children), new ObservableCollection<TemplateTreeItem>(newTree[i].Children));

                    }

                i++;
            }

            return newTree;
        }

        /// <summary>
        /// Shows the document editor for the document loaded by its path. Tag values left from the
        /// previous document are cleared before the new one is handed to the editor.
        /// </summary>
        private async Task SelectDocument(TemplateItem item)
        {
            IsFolderSelected = false;
            IsDocumentSelected = true;
            IsSaveVisible = false;
            AddFileSelected = false;
            IsDefaultSelected = false;
            IsAddTemplateSelected = false;
            IsApplyRetrospectively = false;

            CurrentDocument = await templateService.LoadDocument(item.Path);

            IsAddFolder = false;

            Save = commandProvider.CreateRelayCommand(
            v => Validate(),
                async o =>
                {
                    await SaveDocumentCommand();
                });

            Delete = commandProvider.CreateRelayCommand(
            e => CurrentDocument.Path != null,
            e =>
            {
                dialogsService.Open(Models.Dialog.Confirmation,
                    new ConfirmationParameters
                    {
                        Title = CoreTerms.TemplateManager_Button_DeleteDocument,
                        Text = CoreTerms.TemplateManager_Text_DeleteDocument,
                        ConfirmCallback = async () =>
                        {
                            await DeleteDocumentCommand();
                        }
                    });
            });

            ButtonText = CoreTerms.TemplateManager_Button_SaveDocument;
            ButtonDeleteText = CoreTerms.TemplateManager_Button_DeleteDocument;
            EditTemplateDocumentViewModel.UpdateTagValuesViewModel.Tags.Clear();
            EditTemplateDocumentViewModel.CurrentDocument = CurrentDocument;
        }

        /// <summary>
        /// Saves whichever existing item is open. A folder is saved when its Name is set, a
        /// template when CurrentTemplate.Name is set, and a document whenever that panel is shown.
        /// The add panels are never saved from here.
        /// </summary>
        private async Task SaveChanges()
        {
            if (IsFolderSelected && !string.IsNullOrEmpty(CurrentFolder.Name))
            {
                await SaveFolderCommand();
            }

            if (IsDocumentSelected)
            {
                await SaveDocumentCommand();
            }

            if (IsFolderSelected && !string.IsNullOrEmpty(CurrentTemplate.Name))
            {
                await SaveTemplateCommand();
            }
        }

        /// <summary>
        /// Saves pending edits, clears state, raises the busy flags and loads the new item by its
        /// type. If the save throws, the new item is not loaded, but the finally block still clears
        /// the busy flags.
        /// </summary>
        private async Task ChangeSelection(object treeItem)
        {
            try
            {
                await SaveChanges();
                ClearCurrentSelection();

                BlockScreenModel.IsBusy = true;
                SpinnerModel.IsBusy = true;

                CurrentSelectionObject = treeItem as TemplateTreeItem;
                if (treeItem is TemplateTreeItem item)
                {
                    switch (item.Type)
                    {
                        case TemplateItemType.Folder:
                            await SelectFolder(item);
                            break;
                        case TemplateItemType.Template:
                            await SelectTemplate(item);
                            break;
                        case TemplateItemType.Document:
                            await SelectDocument(item);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            finally
            {
                SpinnerModel.IsBusy = false;
                BlockScreenModel.IsBusy = false;

            }
        }

        /// <summary>
        /// For each group in the permissions editor, the group with the same Name in the target
        /// item's permissions is updated. The target is the document when isDocument is set, the
        /// folder when isFolder is set, and the template otherwise. InheritedFromParent is stored
        /// as Default, and other values are cast across to the service enum. Groups with no match
        /// are skipped. The chosen item's permission path and default permission are then set.
        /// </summary>
        private void GetPermissions(UpdatePermissionsViewModel permissionsView, bool isDocument, bool isTemplate, bool isFolder)
        {
            foreach (var groupPermission in permissionsView.GroupPermissions)
            {
                var permission = !isDocument
                    ? !isFolder
                        ? CurrentTemplate.Permissions.GroupPermissions.FirstOrDefault(p => p.Name == groupPermission.Name)
                        : CurrentFolder.Permissions.GroupPermissions.FirstOrDefault(p => p.Name == groupPermission.Name)
                    : CurrentDocument.Permissions.GroupPermissions.FirstOrDefault(p => p.Name == groupPermission.Name);

                if (permission != null)
                {
                    permission.Permissions = (Services.Models.Permissions.Permission)(groupPermission.Permissions == DisplayPermission.InheritedFromParent
                        ? DisplayPermission.Default
                        : groupPermission.Permissions);
                }
            }

            if (isDocument)
            {
                CurrentDocument.Permissions.Path = CurrentDocument.Path;
                CurrentDocument.Permissions.DefaultPermission = permissionsView.DefaultPermission;
            }

            if (isFolder)
            {
                CurrentFolder.Permissions.Path = CurrentFolder.Path;
                CurrentFolder.Permissions.DefaultPermission = permissionsView.DefaultPermission;
            }

            if (isTemplate)
            {
                CurrentTemplate.Permissions.Path = CurrentTemplate.Path;
                CurrentTemplate.Permissions.DefaultPermission = permissionsView.DefaultPermission;
            }
        }

        /// <summary>
        /// Copies source into target unless either is null or both have the same Path. The tree is
        /// reloaded with IsCopied set, so the branch of pathToSelect is expanded, and then the copy
        /// is selected.
        /// </summary>
        public async Task Copy(TemplateTreeItem source, TemplateTreeItem target)
        {
            if (source == null || target == null || source.Path == target.Path)
            {
                return;
            }

            await CopyItem(source, target);
            IsCopied = true;
            await GetTemplatesTree();
            IsCopied = false;
            GoToCreatedItem(TemplateTree);
        }

        /// <summary>
        /// Dispatches on the source type: folders are copied recursively and documents as files.
        /// Template items are skipped.
        /// </summary>
        public async Task CopyItem(TemplateTreeItem source, TemplateTreeItem target)
        {
            if (source == null || target == null || source.Path == target.Path)
            {
                return;
            }

            switch (source.Type)
            {
                case TemplateItemType.Folder:
                    await CopyFolder(source, target);
                    break;
                case TemplateItemType.Document:
                    await CopyFile(source, target);
                    break;
                case TemplateItemType.Template:
                    break;
            }
        }
        /// <summary>
        /// Creates the folder under target with a name made unique by GetNameIfCopy, then copies
        /// each child into it. Children get a target item built from the new path with an empty
        /// Children list, so GetNameIfCopy returns their names unchanged.
        /// </summary>
        private async Task CopyFolder(TemplateTreeItem folder, TemplateTreeItem target)
        {
            var folderName = GetNameIfCopy(folder, target);

            // A separator is added only when the target path lacks one: Tpl becomes Tpl/, while
            // Tpl/Docs/ is used as it is.
            var addSlash = target.Path.EndsWith("/") ? string.Empty : "/";
            pathToSelect = target.Path + addSlash + folderName;
            await templateService.SaveFolder(
                new Folder
                {
                    Name = folder.Name,
                    Path = $"{target.Path}{addSlash}{folderName}/",
                    Columns = await foldersService.DefaultColumnDescriptors()
                },
                folderName);

            if (folder.Children != null)
            {
                foreach (var child in folder.Children)
                {
                    await CopyItem(child, new TemplateTreeItem { Path = $"{target.Path}{addSlash}{folderName}/", Children = new List<TemplateTreeItem>() });
                }
            }
        }

        /// <summary>
        /// Returns item.Name unchanged when the target has no Children list. Otherwise, while a
        /// clash remains, it appends a space and the copy term to the base name and adds any
        /// document extension back at the end. Inside the loop, titles are compared against the
        /// base name without its extension, and CopyFile repeats the check with the extension
        /// included.
        /// </summary>
        private string GetNameIfCopy(TemplateTreeItem item, TemplateTreeItem target)
        {
            if (target.Children == null)
            {
                return item.Name;
            }

            var duplikate = target.Children.Any(child => child.Title.Equals(item.Name));
            var name = item.Name;
            var extension = string.Empty;
            if (item.Type == TemplateItemType.Document)
            {
                try
                {
                    // For a name that FileInfo rejects, the empty catch keeps the full name and an
                    // empty extension.
                    var file = new FileInfo(item.Name);
                    name = Path.GetFileNameWithoutExtension(file.Name);
                    extension = file.Extension;
                }
                catch
                {
                }
            }

            while (duplikate)
            {
                name = name + " " + CoreTerms.Menu_Item_Copy;
                duplikate = target.Children.Any(child => child.Title.Equals(name));
            }

            return name + extension;
        }
        /// <summary>
        /// Gets a candidate name from GetNameIfCopy, then keeps inserting a space and the copy term
        /// before the extension while any child of target has exactly that Title. For example,
        /// a.docx with siblings a.docx and a plus the term plus .docx becomes a followed by the
        /// term twice, then .docx. A null Children list skips the loop. The new document's Source
        /// is the source item's Path.
        /// </summary>
        private async Task CopyFile(TemplateTreeItem file, TemplateTreeItem target)
        {
            var fileName = GetNameIfCopy(file, target);
            var duplicate = target.Children?.Any(child => child.Title.Equals(fileName));

            while (duplicate == true)
            {
                var name = fileName;
                var extension = string.Empty;
                try
                {
                    var info = new FileInfo(fileName);
                    name = Path.GetFileNameWithoutExtension(info.Name);
                    extension = info.Extension;
                }
                catch
                {
                }

                fileName = name + " " + CoreTerms.Menu_Item_Copy + extension;
                duplicate = target.Children?.Any(child => child.Title.Equals(fileName));
            }

            // Same separator rule as CopyFolder, and pathToSelect is set so that Copy can select
            // the new file after the reload.
            var addSlash = target.Path.EndsWith("/") ? string.Empty : "/";
            pathToSelect = target.Path + addSlash + fileName;

            await templateService.SaveDocument(new Document
            {
                Name = fileName,
                Path = target.Path + addSlash + fileName,
                Source = file.Path
            }, fileName, false);
        }
    }

}
