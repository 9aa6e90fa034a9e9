/*
 * Builds every command that CommandHelper exposes, each pairing a can-execute predicate with an
 * action through commandProvider.CreateRelayCommand. The predicates read state shared across the
 * class: IsConnected, IsReadOnly, IsSearch, IsSelectedItemReadOnly, context and ActiveSelection.
 * Because they read it each time they are evaluated, a command's enabled state follows the current
 * connection and selection. The actions either open a dialog through dialogsService, publish a
 * message on messageHub, call applicationService, or hand off to other CommandHelper methods. Many
 * actions read ActiveSelection[0] and rely on their predicate having checked the selection count
 * first.
 */
namespace BrasaRio.Client.Core.Concrete.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using BrasaRio.Client.Core.Abstracts;
    using BrasaRio.Client.Core.Messages;
    using BrasaRio.Client.Core.Models;
    using BrasaRio.Client.Core.Models.Tags;
    using BrasaRio.Localizations.Properties.Core;
    using BrasaRio.Services.Abstracts;
    using BrasaRio.Services.Models;
    using BrasaRio.Services.Models.Preferences;
    using BrasaRio.WebDavClient.Models;

    public partial class CommandHelper
    {
        public void CreateCommands()
        {
            // The predicate always returns false and the action does nothing, so this command and
            // EmptyCommand stay disabled placeholders wherever the host honours the predicate.
            NotImplementedCommand = commandProvider.CreateRelayCommand(o => false, o => { });

            EmptyCommand = commandProvider.CreateRelayCommand(o => false, o => { });

            // Needs a live connection and a writable session; the dialog is opened without
            // parameters.
            ChangePasswordCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly,
                o => { dialogsService.Value.Open(Dialog.ChangeMyPassword); });

            // Enabled only for exactly one selected item whose local copy exists. For a document,
            // the file at LocalName must exist; for a folder, CheckFolder must return true; any
            // other object type leaves it disabled. The check touches the file system on every
            // evaluation.
            ShowInExplorerCommand = commandProvider.CreateRelayCommand(
                o => IsConnected &&
                    ActiveSelection.Count == 1 && ((
                        ActiveSelection[0].Type == ObjectType.Document &&
                        fileSystemHelper.CheckFile(fileSystemHelper.LocalName(ActiveSelection[0])).Exists) ||
                        (ActiveSelection[0].Type == ObjectType.Folder &&
                        fileSystemHelper.CheckFolder(fileSystemHelper.LocalName(ActiveSelection[0])))),
                o =>
                {
                    // The local name is computed again rather than reused from the predicate, so
                    // the path shown is the one current when the command runs.
                    var name = fileSystemHelper.LocalName(ActiveSelection[0]);
                    applicationService.Value.ShowInFolder(name);
                });

            // Unlike ShowInExplorerCommand, this one does not check that a local path exists, and
            // it builds the path with LocalDriveName instead of LocalName.
            ShowInDriveCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && ActiveSelection.Count == 1,
                o =>
                {
                    var currentSelection = ActiveSelection[0];
                    var name = fileSystemHelper.LocalDriveName(currentSelection);
                    applicationService.Value.ShowInFolder(name);
                });

            // The single selected item and its Name are passed to QuickLook as separate arguments.
            QuickLookCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && ActiveSelection.Count == 1,
                parameters => { QuickLook(ActiveSelection[0], ActiveSelection[0].Name); });

            // Passes false to CopyToClipboard; CopyUniversalLinkToClipboardCommand below is the
            // same command with true.
            CopyLinkToClipboardCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly && ActiveSelection.Count > 0,
                o => { CopyToClipboard(false); });

            CopyUniversalLinkToClipboardCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly && ActiveSelection.Count > 0,
                o => { CopyToClipboard(true); });

            // The command parameter is cast with "as", so a parameter that is not a
            // List<ObjectDescriptor> reaches AddToFavourites as null instead of throwing. The
            // selection is used only by the predicate.
            AddToFavouritesCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly && ActiveSelection.Count > 0,
                async o => await AddToFavourites(o as List<ObjectDescriptor>));

            // Blocked in search results and when the selected item is read-only, on top of the
            // connection and session checks.
            CreateDocumentFromMasterCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly && !IsSearch && !IsSelectedItemReadOnly,
                o => { dialogsService.Value.Open(Dialog.CreateDocumentView); });

            // Only the connection is checked, and EmptyTrashcan is called without being awaited.
            EmptyTrashcanCommand = commandProvider.CreateRelayCommand(
                o => IsConnected,
                o => { EmptyTrashcan(); });

            // Enabled when at least one selected item is free. For example, a selection of three
            // documents with one not checked out enables it. CheckOut receives no arguments.
            CheckOutCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly && !IsSelectedItemReadOnly && !IsAttachment &&
                     ActiveSelection.Count(i => !i.IsCheckedOut) > 0,
                async o => await CheckOut());

            // Both branches, an item checked out to me or an item not yet checked out, are
            // guarded by IsConnected and !IsReadOnly.
            OpenEditCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly &&
                         (ActiveSelection.Count(i => i.CheckedOutToMe) > 0 ||
                         ActiveSelection.Count(i => !i.IsCheckedOut) > 0),
                async o =>
                {
                    // Only the first selected item decides the branch, even though the predicate
                    // may have been satisfied by a different item. A checked-out first item is
                    // opened with true, the editing flag; OpenViewCommand passes false.
                    if (ActiveSelection[0].IsCheckedOut)
                    {
                        await OpenFileOrFolder(ActiveSelection[0], true);
                    }
                    else
                    {
                        // A free first item is checked out only when the selected item is not
                        // read-only; otherwise the command does nothing.
                        if (!IsSelectedItemReadOnly)
                        {
                            await CheckOut();
                        }
                    }
                });

            // Here && binds tighter than ||, so CheckCheckoutToMe alone enables the command
            // without the admin or read-only checks; admins may undo any check-out in the
            // selection.
            UndoCheckOutCommand = commandProvider.CreateRelayCommand(
                o => context.IsAdmin &&
                     !IsReadOnly &&
                     ActiveSelection.Any(s => s.IsCheckedOut) || CheckCheckoutToMe(),
                async o => await UndoCheckOut(ActiveSelection));

            // The whole selection is passed to CheckIn, although the predicate only requires one
            // item checked out to the current user.
            CheckInCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly && !IsSearch &&
                     ActiveSelection.Count(i => i.CheckedOutToMe) > 0,
                async o => await CheckIn(ActiveSelection));

            // Blocked in search results, as are the other commands that create content in the
            // current folder.
            NewFolderCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly && !IsSelectedItemReadOnly && !IsSearch,
                o =>
                {
                    // The new folder defaults to the tab service's root folder.
                    var parameters = new EditFolderParameters
                    {
                        CreateNew = true,
                        RootFolder = tabsService.Value.RootFolder
                    };

                    // A single selected folder becomes the parent instead. Any other selection
                    // keeps the root folder: nothing selected, several items, or one document.
                    if (ActiveSelection.Count == 1 && ActiveSelection[0].Type == ObjectType.Folder)
                    {
                        parameters.RootFolder = ActiveSelection[0];
                    }

                    dialogsService.Value.Open(Dialog.EditFolder, parameters);
                });

            // CanEditFolder supplies the connection and selection rules; the read-only checks are
            // added here.
            EditFolderCommand = commandProvider.CreateRelayCommand(
                o => CanEditFolder() && !IsReadOnly && !IsSelectedItemReadOnly,
                o =>
                {
                    // Documents are filtered out, and the explicit cast requires every remaining
                    // item to be a NamedObjectDescriptor.
                    dialogsService.Value.Open(
                        Dialog.EditFolder,
                        new EditFolderParameters
                        {
                            CreateNew = false,
                            Folders = ActiveSelection.Where(s => s.Type != ObjectType.Document)
                                .Select(a => (NamedObjectDescriptor)a).ToList()
                        });
                });

            // CanUpdateDocumentsTags adds its own selection rule to the usual connection,
            // read-only and search checks.
            UpdateDocumentTagsCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly && !IsSelectedItemReadOnly && !IsSearch &&
                     CanUpdateDocumentsTags(),
                o =>
                {
                    // Only documents that are not checked out are passed, so a mixed selection is
                    // trimmed. For example, two selected documents with one checked out send a
                    // list of one.
                    dialogsService.Value.Open(Dialog.UpdateDocumentTags, new UpdateTagsParameters
                    {
                        Documents = ActiveSelection
                            .Where(a => a.Type == ObjectType.Document && !a.IsCheckedOut).Select(a => (ObjectDescriptor)a)
                            .ToList(),
                        UpdateTagsAction = UpdateTagsActionType.UpdateDocument
                    });
                });

            // The selection is passed whole, and the predicate does not look at its size.
            MailAsAttachmentCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly,
                o => { MailAsAttachment(ActiveSelection); });

            // Renaming requires exactly one selected item that is not checked out, so locked items
            // cannot be renamed from here.
            OpenRenameCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly && !IsSelectedItemReadOnly && ActiveSelection.Count == 1 &&
                     !ActiveSelection[0].IsCheckedOut,
                parameters => { dialogsService.Value.Open(Dialog.RenameDocument, ActiveSelection[0]); });

            // Only for a single document. The dialog also gets the item's check-out state and the
            // preferences field, so it can adjust to whether the document is locked and by whom.
            VersionHistoryCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly && ActiveSelection.Count == 1 &&
                     ActiveSelection[0].Type == ObjectType.Document,
                parameters =>
                {
                    var document = ActiveSelection[0];
                    dialogsService.Value.Open(Dialog.VersionHistory, new VersionHistoryParameters
                    {
                        DocumentName = document.Name,
                        IsCheckedOut = document.IsCheckedOut,
                        IsCheckedOutToMe = document.CheckedOutToMe,
                        ToolsPreferences = preferences
                    });
                });

            // Uses the single-argument overload and forwards the command parameter straight to the
            // dialog.
            PreferencesCommand = commandProvider.CreateRelayCommand(
                parameters => dialogsService.Value.Open(Dialog.Preferences, parameters));

            // Forwards the command parameter to the extension manager dialog.
            ExtensionManagerCommand = commandProvider.CreateRelayCommand(
                o => !IsReadOnly && IsConnected,
                parameters => dialogsService.Value.Open(Dialog.ExtensionManager, parameters));

            // Uses the single-argument overload with no predicate of its own.
            ExitCommand = commandProvider.CreateRelayCommand(
                parameters => applicationService.Value.Exit());

            // Targets the active tab, falling back to Guid.Empty when there is none. That fallback
            // is the same TabId that RefreshAllCommand always sends.
            RefreshCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsSearch,
                o =>
                    messageHub.Publish(new RefreshRequested
                    {
                        TabId = tabsService.Value.ActiveTabId ?? Guid.Empty
                    }));

            RefreshAllCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsSearch,
                o =>
                    messageHub.Publish(new RefreshRequested
                    {
                        TabId = Guid.Empty,
                    }));

            // Connect and DisConnect publish the same ConnectDisconnect action; their predicates
            // are opposite states of IsConnected. Only this one sets ConnectionId explicitly to
            // Guid.Empty.
            ConnectCommand = commandProvider.CreateRelayCommand(
                param => !IsConnected,
                parameters => messageHub.Publish(new ConnectionChangeRequested
                {
                    Action = ConnectionAction.ConnectDisconnect,
                    ConnectionId = Guid.Empty
                }));

            DisConnectCommand = commandProvider.CreateRelayCommand(
                param => IsConnected,
                parameters => messageHub.Publish(new ConnectionChangeRequested
                {
                    Action = ConnectionAction.ConnectDisconnect
                }));

            // Publishes ConnectionAction.New with no predicate.
            NewServerCommand = commandProvider.CreateRelayCommand(
                parameters => messageHub.Publish(new ConnectionChangeRequested
                {
                    Action = ConnectionAction.New
                }));

            AboutCommand = commandProvider.CreateRelayCommand(
                parameters => dialogsService.Value.Open(Dialog.About));

            // AutoUpdate is awaited inside the action.
            AutoUpdateCommand = commandProvider.CreateRelayCommand(async o => await AutoUpdate());

            // Opens a fixed support address through the application service.
            HelpCommand = commandProvider.CreateRelayCommand(
                parameters => applicationService.Value.OpenUrl(new Uri("http://www.brasario.example/support/")));

            // Only a single item that is not a document can open in a tab.
            OpenInTabCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && ActiveSelection.Count == 1 && ActiveSelection[0].Type != ObjectType.Document,
                parameters => 
                {
                    // If OpenedTabs is null, tabsCount is null, and the lifted comparison below is
                    // false, so the limit message is shown.
                    var tabsCount = tabsService.Value.OpenedTabs?.Count;
                    var allowedTabsCount = tabsService.Value.AllowedTabsCount;

                    // For example, with 3 tabs open and 5 allowed, the tab request is published;
                    // with 5 open and 5 allowed, the limit message appears instead.
                    if (tabsCount < allowedTabsCount && tabsCount.HasValue) 
                    {
                        messageHub.Publish(new OpenTabRequested 
                        {
                            Path = ActiveSelection[0].Path.ToString(), 
                            Name = ActiveSelection[0].Name, 
                            IsAdmin = ActiveSelection[0].IsAdminFolder, 
                            IsReadOnly = ActiveSelection[0].IsReadOnly 
                        });
                    }
                    else 
                    {
                        // The message text is formatted with the allowed count, not the current
                        // count.
                        dialogsService.Value.Information(new InformationParameters
                        {
                            Text = string.Format(CoreTerms.OpenTab_Message_Limit, tabsService.Value.AllowedTabsCount)
                        });
                    }
                });

            // Uses the single-argument overload. Folder comes from
            // tabsService.Value.ActiveSelection[0], while IsAdmin comes from this class's
            // ActiveSelection[0]: its IsAdminFolder for a non-document, or null for a document.
            OpenEnclosingFolderCommand = commandProvider.CreateRelayCommand(
                o => messageHub.Publish(new ShowFolderRequested
                {
                    TabId = tabsService.Value.ActiveTabId ?? Guid.Empty,
                    Folder = tabsService.Value.ActiveSelection[0],
                    IsAdmin = ActiveSelection[0].Type != ObjectType.Document
                        ? ActiveSelection[0].IsAdminFolder
                        : (bool?)null
                }));

            // Blocked in search results and under any read-only condition.
            AddExistingFilesCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly && !IsSelectedItemReadOnly && !IsSearch,
                async o => await AddExistingFiles());

            // CanPrint supplies the remaining rules; only the session read-only check is added.
            PrintCommand = commandProvider.CreateRelayCommand(
                o => CanPrint() && !IsReadOnly,
                async o => await Print());

            // Creating a share also requires the Shares flag in context.AllowedFeatures;
            // EditShareCommand below does not check that flag.
            CreateShareCommand = commandProvider.CreateRelayCommand(
                o => context.AllowedFeatures.HasFlag(Features.Shares) &&
                    IsConnected && !IsReadOnly && ActiveSelection.Count == 1,
                o =>
                {
                    dialogsService.Value.Open(
                        Dialog.EditShare,
                        new EditShareParameters
                        {
                            Item = ActiveSelection[0],
                            CreateNew = true
                        });
                });

            EditShareCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly && ActiveSelection.Count == 1,
                o =>
                {
                    dialogsService.Value.Open(
                        Dialog.EditShare,
                        new EditShareParameters
                        {
                            Item = ActiveSelection[0],
                            CreateNew = false
                        });
                });

            // Subscribe is called for the single selected item and is not awaited.
            SubscribeCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly && ActiveSelection.Count == 1,
                parameters => Subscribe(ActiveSelection[0]));

            // CanMoveToTrash is the whole gate; unlike restore and delete below, no IsReadOnly
            // check is added.
            MoveToTrashCommand = commandProvider.CreateRelayCommand(
                o => CanMoveToTrash(),
                o => MoveToTrashAfterConfirm());

            RestoreFromTrashCommand = commandProvider.CreateRelayCommand(
                o => CanRestoreFromTrash() && !IsReadOnly,
                async o => await RestoreFromTrash());

            DeleteCommand = commandProvider.CreateRelayCommand(
                o => CanDeleteFromTrash() && !IsReadOnly,
                async o => await DeleteFromTrash());

            // CanDownload is the whole gate.
            DownloadFilesCommand = commandProvider.CreateRelayCommand(
                o => CanDownload(),
                async o => await DownloadFiles());

            // Enabled when any selected item is not checked out to the current user, but only the
            // first item is opened, with false as the editing flag.
            OpenViewCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && ActiveSelection.Count(i => !i.CheckedOutToMe) > 0,
                async o => await OpenFileOrFolder(ActiveSelection[0], false));

            // The first selected item is handed to the permissions dialog.
            PermissionsCommand = commandProvider.CreateRelayCommand(
                o => CanEditPermissions(),
                parameters => dialogsService.Value.Open(Dialog.Permissions, ActiveSelection[0]));

            // Wraps the provider's Copy command, adding a read-only guard and forwarding the
            // parameter. PasteCommand below is the provider's command as is, so its rules are the
            // provider's.
            CopyCommand = commandProvider.CreateRelayCommand(
                o => !IsReadOnly,
                parameters => commandProvider.Copy.Execute(parameters));

            PasteCommand = commandProvider.Paste;

            // StartNewCompare runs synchronously, while CompareTo awaits CompareDocuments; both
            // use the first selected item.
            StartCompare = commandProvider.CreateRelayCommand(
                o => CanStartCompare() && !IsReadOnly,
                o => StartNewCompare(ActiveSelection[0]));

            CompareTo = commandProvider.CreateRelayCommand(
                o => CanCompare() && !IsReadOnly,
                async o => await CompareDocuments(ActiveSelection[0]));

            // CanPrintSpecial is the whole gate, with no read-only check added.
            PrintSpecial = commandProvider.CreateRelayCommand(
                o => CanPrintSpecial(),
                async o => await PrintSpecialDocument());

            // Only the connection is checked.
            LicenceManagerCommand = commandProvider.CreateRelayCommand(
                o => IsConnected,
                parameters => dialogsService.Value.Open(Dialog.LicenceManager));

            EmailServerConfigurationCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly,
                parameters => dialogsService.Value.Open(Dialog.EmailServerConfiguration));

            // Admins only. Flips the admin-folder preference, then publishes a fixed sequence of
            // change messages.
            ShowAdminFoldersCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && context.IsAdmin,
                async o =>
                {
                    // The preference is loaded, toggled and saved before any message is published.
                    var uiPreferences = await uiPreferencesService.Load();
                    uiPreferences.ShownFolders.ShowAdmin = !uiPreferences.ShownFolders.ShowAdmin;
                    await uiPreferencesService.Save(uiPreferences);

                    // The left bar's root collection is asked to update first.
                    messageHub.Publish(new LeftBarUpdateRequest(LeftBarCollection.Root));

                    messageHub.Publish(
                        new CommonChangeRequest
                        {
                            Action = CommonAction.ShowAdminFolderChanged
                        });

                    // Turning admin folders off also publishes ShowEveryFolderChanged.
                    if (!uiPreferences.ShownFolders.ShowAdmin)
                    {
                        messageHub.Publish(
                            new CommonChangeRequest
                            {
                                Action = CommonAction.ShowEveryFolderChanged
                            });
                    }

                    // CloseAdminTabs is published whether the flag was turned on or off.
                    messageHub.Publish(
                        new CommonChangeRequest
                        {
                            Action = CommonAction.CloseAdminTabs
                        });

                    // The list-view refresh is sent with Guid.Empty as TabId;
                    // ShowEveryFolderCommand refreshes the active tab instead.
                    messageHub.Publish(
                        new RefreshRequested
                        {
                            TabId = Guid.Empty,
                            RefreshTarget = RefreshPanels.ListView
                        });
                });

            // Mirrors ShowAdminFoldersCommand for the ShowEvery preference, with its own sequence
            // of change messages.
            ShowEveryFolderCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && context.IsAdmin,
                async o =>
                {
                    var uiPreferences = await uiPreferencesService.Load();
                    uiPreferences.ShownFolders.ShowEvery = !uiPreferences.ShownFolders.ShowEvery;
                    await uiPreferencesService.Save(uiPreferences);

                    // The left bar update is published before the change messages, in the same
                    // order as the admin toggle.
                    messageHub.Publish(new LeftBarUpdateRequest(LeftBarCollection.Root));

                    // This toggle publishes ShowAdminFolderChanged, not ShowEveryFolderChanged.
                    messageHub.Publish(
                        new CommonChangeRequest
                        {
                            Action = CommonAction.ShowAdminFolderChanged
                        });

                    // Turning the preference off also closes tabs through CloseEveryFolderTabs.
                    if (!uiPreferences.ShownFolders.ShowEvery)
                    {
                        messageHub.Publish(
                            new CommonChangeRequest
                            {
                                Action = CommonAction.CloseEveryFolderTabs
                            });
                    }

                    // CloseHiddenTabs follows on every toggle.
                    messageHub.Publish(
                        new CommonChangeRequest
                        {
                            Action = CommonAction.CloseHiddenTabs
                        });

                    // Refreshes the list view of the active tab, or sends Guid.Empty when no tab
                    // is active.
                    messageHub.Publish(
                        new RefreshRequested
                        {
                            TabId = tabsService.Value.ActiveTabId ?? Guid.Empty,
                            RefreshTarget = RefreshPanels.ListView
                        });
                });

            UsersAndGroupsCommand = commandProvider.CreateRelayCommand(
                o => IsConnected,
                parameters => dialogsService.Value.Open(Dialog.UsersAndGroups));

            // Calls OpenTemplateManager with a fixed folder path; TagManagerCommand below calls
            // OpenManager with its own fixed path.
            TemplateManagerRelayCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly,
                async parameters => await OpenTemplateManager(
                    "/BrasaRioConfig/Templates/",
                    Dialog.TemplateManager));

            TagManagerCommand = commandProvider.CreateRelayCommand(
                o => IsConnected && !IsReadOnly,
                async parameters => await OpenManager(
                    "/BrasaRioConfig/MetaTags/",
                    Dialog.TagManager));

            // CanUnpackEmail supplies the selection rules; the read-only check is added here.
            UnpackEmailCommand = commandProvider.CreateRelayCommand(
                o => CanUnpackEmail() && !IsReadOnly,
                async o => await UnpackEmail());

            // CanDuplicateItems is the whole gate, with no read-only check added.
            DuplicateCommand = commandProvider.CreateRelayCommand(
                o => CanDuplicateItems(),
                async o => await Duplicate());
        }
    }
}
