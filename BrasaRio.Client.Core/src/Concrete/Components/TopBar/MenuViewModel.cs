/*
 * Builds and maintains the application's top menu bar as an observable tree of MenuItem objects,
 * each bound to a command exposed by CommandHelper. The constructor creates the fixed top-level
 * menus in a set order, with File first, and then subscribes to message-hub events that reshape
 * the tree at runtime. Connection changes swap between the basic and full Admin menus, rebuild the
 * server-provided Reports list and reapply preferences. Tab selection changes switch File between
 * a single-document variant and a folder or multi-selection variant, and rewrite report names that
 * embed the selected document or folder. Plugin load events add or remove an Add-ins menu. Several
 * entries are shared instances placed in more than one menu, and items are often inserted at fixed
 * indexes, so the order of entries in the construct methods matters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.Services.Models.Reports;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Client.Core.Concrete.Components.TopBar
{
    public class MenuViewModel : BaseViewModel
    {
        /// <summary>
        /// Top-level menus shown by the bar. ConstructFileMenu adds first and later additions such
        /// as Add-ins are appended, so index 0 holds a File variant; CheckPreferences and
        /// ProcessSelectionChanges rely on that position.
        /// </summary>
        public ObservableCollection<MenuItem> MenuItems { get; }
        /// <summary>
        /// Last UI preferences loaded by SetAdminFolderNames; the field holds a default instance
        /// until the first load.
        /// </summary>
        private UiPreferences uiPreferences { get; set; }
        /// <summary>
        /// Source of every command bound to a menu entry. SetAdminFolderNames also compares its
        /// command instances by reference to locate the admin folder toggles.
        /// </summary>
        private readonly CommandHelper commandHelper;
        /// <summary>
        /// File variant shown when exactly one document is selected; it is the one added to
        /// MenuItems at construction.
        /// </summary>
        private MenuItem fileMenuItem;
        /// <summary>
        /// Admin menu used for non-admins or while disconnected; fullAdminMenu holds the
        /// administrator variant. Both carry the same Name, so a lookup by name finds whichever one
        /// is currently shown.
        /// </summary>
        private MenuItem defaultAdminMenu;
        private MenuItem fullAdminMenu;
        /// <summary>
        /// File variant for folders and for empty or multiple selections. It is built in the
        /// constructor but only placed into MenuItems by ProcessSelectionChanges.
        /// </summary>
        private MenuItem fileFolderMenuItem;
        /// <summary>
        /// Delete entry that is placed in the shown File menu only while the active tab is inside a
        /// trash folder.
        /// </summary>
        private MenuItem deleteMenuItem;
        /// <summary>
        /// One instance shared by both File variants; CheckIfSharingIsEnabled inserts or removes it
        /// according to the Shares feature flag.
        /// </summary>
        private MenuItem shareMenuItem;
        /// <summary>
        /// Resolved on first use, which is the first tab selection-change message or report build,
        /// not during construction.
        /// </summary>
        private readonly Lazy<ITabsService> tabsService;
        private readonly IReportsService reportsService;
        private readonly IContext context;
        private readonly IPluginManager pluginManager;
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly IPreferencesService preferencesService;
        private readonly IUiPreferencesService uiPreferencesService;
        /// <summary>
        /// Plain copy-link entry, shared by both File variants. CheckPreferences swaps it with
        /// copyLinkXBrasarioMenuItem at the same position.
        /// </summary>
        private MenuItem copyLinkClipboardMenuItem;
        /// <summary>
        /// Copy-link entry with a submenu offering both link kinds. It shares the Name of
        /// copyLinkClipboardMenuItem, so CheckPreferences can find whichever of the two is in
        /// place.
        /// </summary>
        private MenuItem copyLinkXBrasarioMenuItem;

        /// <summary>
        /// Localized placeholder put in place of the document token when no single document is
        /// selected; it is read once per instance.
        /// </summary>
        private readonly string NoFileSelected = CoreTerms.Menu_Const_NoFileSelected;
        /// <summary>
        /// Tokens a report name may contain as its DynamicParameter. They are replaced with a
        /// document or folder name when the Reports menu is built and again on each selection
        /// change.
        /// </summary>
        private const string SelectedDocumentParameter = "@{selecteddocument}";
        private const string SelectedFolderParameter = "@{selectedfolder}";
        /// <summary>
        /// Backing field for IsEnabled; the bar starts enabled.
        /// </summary>
        private bool isEnabled = true;

        /// <summary>
        /// Stores the collaborators, creates the shared entries, builds every menu and then wires
        /// the runtime updates. The construct calls come before the subscriptions because the
        /// handlers index into MenuItems and use the File and Admin variants those calls create.
        /// </summary>
        public MenuViewModel(CommandHelper commandHelper, IUiPreferencesService uiPreferencesService, IPreferencesService preferencesService,
            IMessageHub messageHub, Lazy<ITabsService> tabsService, IReportsService reportsService, IFileSystemHelper fileSystemHelper,
            IContext context, IPluginManager pluginManager)
        {
            this.commandHelper = commandHelper;
            this.tabsService = tabsService;
            this.reportsService = reportsService;
            this.preferencesService = preferencesService;
            this.context = context;
            this.pluginManager = pluginManager;
            this.fileSystemHelper = fileSystemHelper;
            this.uiPreferencesService = uiPreferencesService;

            // Created before any construct call, since each of them appends to this collection.
            MenuItems = new ObservableCollection<MenuItem>();
            // Default instance, so uiPreferences is not null before SetAdminFolderNames first
            // loads it.
            uiPreferences = new UiPreferences();
            // The share entry is not placed anywhere here; CheckIfSharingIsEnabled inserts it
            // after a connection.
            shareMenuItem = new MenuItem
            {
                Name = CoreTerms.Menu_Item_CreateShare,
                Action = this.commandHelper.CreateShareCommand
            };
            // Must exist before ConstructFileMenu and ConstructFileFolderMenu run, because both
            // put this same instance into their lists.
            copyLinkClipboardMenuItem = new MenuItem
            {
                Name = CoreTerms.Menu_Item_CopyLinkToClipboard,
                Action = this.commandHelper.CopyUniversalLinkToClipboardCommand
            };
            // Alternative copy-link entry with two sub-choices. No menu holds it at construction;
            // CheckPreferences swaps it in when IsXBrasario is set.
            copyLinkXBrasarioMenuItem = new MenuItem
            {
                Name = CoreTerms.Menu_Item_CopyLinkToClipboard,
                MenuItems = new ObservableCollection<MenuItem>
                {
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Universal,
                        Action = this.commandHelper.CopyUniversalLinkToClipboardCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_XBrasario,
                        Action = this.commandHelper.CopyLinkToClipboardCommand
                    }
                }
            };

            // The call order fixes the top-level order: File, Edit, View, Reports, Server, Admin,
            // Help.
            ConstructFileMenu();
            ConstructEditMenu();
            ConstructViewMenu();
            ConstructReportsMenu();
            ConstructServerMenu();
            ConstructAdminMenu();
            ConstructHelpMenu();
            // Builds the folder variant of File without adding it to MenuItems.
            ConstructFileFolderMenu();

            // Plugin load state adds or removes a trailing Add-ins menu. The handler runs on the
            // dispatcher because it changes the bound collection.
            messageHub.Messages<PluginsLoaded>()                
                .ObserveOnDispatcher()
                .Subscribe(x =>
                {
                    if (x.IsLoaded)
                    {
                        ConstructAddInMenu();
                    }
                    else
                    {
                        // On unload the Add-ins menu is found by its localized name. Its plugin
                        // commands are disposed before the menu is removed, and nothing happens if
                        // no such menu exists.
                        var item = MenuItems.FirstOrDefault(menu => menu.Name == CoreTerms.Menu_Item_AddIn);

                        if (item != null)
                        {
                            // Only direct children whose Action is an IPluginCommand are disposed;
                            // other entries and nested submenus are left as they are.
                            foreach (var command in item.MenuItems.Select(item1 => item1.Action).OfType<IPluginCommand>())
                            {
                                command.Dispose();
                            }

                            MenuItems.Remove(item);
                        }
                    }
                });

            // Admin-folder toggle events relabel the Show or Hide entries in the Admin menu.
            var commonActionObserver = messageHub.Messages<CommonChangeRequest>().Where(e => e.Action == CommonAction.ShowAdminFolderChanged)
                .Subscribe(async e => await SetAdminFolderNames());
            RegisterForDispose(commonActionObserver);

            // Preference change requests reapply the Download and copy-link options to the File
            // menu currently shown.
            var preferencesChangesObserver = messageHub.Messages<CommonChangeRequest>()
                .Where(e => e.Action == CommonAction.PreferencesChangeRequested)
                .Subscribe(async e => await CheckPreferences());
            RegisterForDispose(preferencesChangesObserver);

            // Only selection changes in the active tab are handled. tabsService.Value is read
            // inside the filter, so the Lazy is resolved on the first selection-change message.
            var tabSelectionChangeObserver = messageHub.Messages<TabChangeRequest>().Where(e =>
                    e.Action == TabAction.SelectionChanged && e.TabId == tabsService.Value.ActiveTabId)
                .Subscribe(e =>
                {
                    ProcessSelectionChanges();
                });
            RegisterForDispose(tabSelectionChangeObserver);

            var compareMenuChangeObserver = messageHub.Messages<CompareMenuChangeRequested>().Subscribe(e =>
                {
                    // Both File variants share one Name, so the one currently shown is searched.
                    // If File or its Compare entry is absent, the null-conditional lookup passes
                    // null to ReplaceCompareMenuItem.
                    this.commandHelper.ReplaceCompareMenuItem(MenuItems.FirstOrDefault(m => m.Name == CoreTerms.Menu_Item_File)?.MenuItems.FirstOrDefault(m => m.Name == CoreTerms.Menu_Item_Compare), e.NewMenuItem);
                });
            RegisterForDispose(compareMenuChangeObserver);

            // Connection changes run on the dispatcher and rebuild the menus that depend on the
            // connection.
            var connectionChangedObserver = messageHub.Messages<ConnectionChanged>()                
                .ObserveOnDispatcher().Subscribe(async e =>
                {
                    // The Admin menu is swapped first because SetAdminFolderNames, further down,
                    // only finds its toggles in the full Admin menu.
                    ReconstructAdminMenu(e.IsConnected);
                    await ReconstructReportMenu(e.IsConnected);
                    await CheckPreferences();
                    // Only a successful connection restores the admin labels and the share entry
                    // and re-enables the bar. On disconnect the bar stays as
                    // ConnectionChangeRequested left it.
                    if (e.IsConnected)
                    {
                        await SetAdminFolderNames();
                        CheckIfSharingIsEnabled();
                        IsEnabled = true;
                    }
                });

            RegisterForDispose(connectionChangedObserver);

            // A disconnect request disables the whole bar until the next connected
            // ConnectionChanged message.
            var connectionChangeRequestedObserver = messageHub.Messages<ConnectionChangeRequested>().Subscribe(e =>
            {
                if (e.Action == ConnectionAction.ConnectionWasDisconnected)
                {
                    IsEnabled = false;
                }
            });

            RegisterForDispose(connectionChangeRequestedObserver);

            // While a plugin expander is open the bar is disabled. Closing the expander re-enables
            // it whatever the connection state.
            var expanderChangedObserver = messageHub.Messages<PluginExpanderChanged>().Subscribe(e =>
            {
                IsEnabled = !e.IsOpened;
            });

            RegisterForDispose(expanderChangedObserver);
        }


        /// <summary>
        /// Appends an Add-ins menu listing the plugin manager's main menu entries. It does nothing
        /// when that list is null or empty.
        /// </summary>
        private void ConstructAddInMenu()
        {
            // The list is copied into a new ObservableCollection, so later changes to the plugin
            // manager's list do not reach this menu.
            var addInsPluginMenus = pluginManager.PluginsMainMenuItems;
            if (addInsPluginMenus != null && addInsPluginMenus.Any())
            {
                var addin = new MenuItem
                {
                    Name = CoreTerms.Menu_Item_AddIn,
                    MenuItems = new ObservableCollection<MenuItem>(addInsPluginMenus)
                };
                MenuItems.Add(addin);
            }
        }

        /// <summary>
        /// Shows or hides the shared share entry in both File variants according to the Shares flag
        /// of the current context. The Contains checks stop repeated connections from inserting a
        /// second copy.
        /// </summary>
        private void CheckIfSharingIsEnabled()
        {
            if (context.AllowedFeatures.HasFlag(Features.Shares))
            {
                if (!fileMenuItem.MenuItems.Contains(shareMenuItem))
                {
                    // Index 4 counts from the base layout of the document variant, where it places
                    // Share right after Mail as attachment. A Show in Drive entry inserted at
                    // index 1 moves where it lands.
                    fileMenuItem.MenuItems.Insert(4, shareMenuItem);
                }
                if (!fileFolderMenuItem.MenuItems.Contains(shareMenuItem))
                {
                    // Index 5 places Share after Add to favourites in the base layout of the
                    // folder variant.
                    fileFolderMenuItem.MenuItems.Insert(5, shareMenuItem);
                }
            }
            // When the flag is absent the entry is removed from both variants; Remove does nothing
            // if it was never inserted.
            if (!context.AllowedFeatures.HasFlag(Features.Shares))
            {
                fileMenuItem.MenuItems.Remove(shareMenuItem);
                fileFolderMenuItem.MenuItems.Remove(shareMenuItem);
            }
        }

        /// <summary>
        /// Builds the File variant for folders and for empty or multiple selections. Compared with
        /// the document variant it adds Open in tab and Edit folder properties, binds Rename to
        /// OpenRenameCommand, and has no Quick look, Update tags, Version history or Print.
        /// </summary>
        private void ConstructFileFolderMenu()
        {
            // Delete is created here but put in neither list; ProcessSelectionChanges inserts it
            // for trash folders.
            deleteMenuItem = new MenuItem
            {
                Name = CoreTerms.Menu_Item_Delete,
                Action = commandHelper.DeleteCommand,
            };
            // Entry positions matter, because CheckIfSharingIsEnabled, CheckPreferences and
            // ProcessSelectionChanges insert into this list at fixed indexes.
            var menu = new MenuItem
            {
                Name = CoreTerms.Menu_Item_File,
                MenuItems = new ObservableCollection<MenuItem>(new Collection<MenuItem>
                {
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_OpenInTab,
                        Action = commandHelper.OpenInTabCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_ShowInExplorer,
                        Action = commandHelper.ShowInExplorerCommand
                    },
                    copyLinkClipboardMenuItem,
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_MailAsAttachment,
                        Action = commandHelper.MailAsAttachmentCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_AddToFavourites,
                        Action = commandHelper.AddToFavouritesCommand
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_New,
                        MenuItems = new ObservableCollection<MenuItem>()
                        {
                            new MenuItem
                            {
                                Name = CoreTerms.Menu_Item_AddExistingFiles,
                                Action = commandHelper.AddExistingFilesCommand
                            },
                            new MenuItem
                            {
                                Name = CoreTerms.Menu_Item_CreateFromDocumentMaster,
                                Action = commandHelper.CreateDocumentFromMasterCommand
                            },
                            new MenuItem
                            {
                                Name = CoreTerms.Menu_Item_NewFolder,
                                Action = commandHelper.NewFolderCommand
                            }
                        }
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Copy,
                        Action = commandHelper.CopyCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Paste,
                        Action = commandHelper.PasteCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Rename,
                        Action = commandHelper.OpenRenameCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Duplicate,
                        Action = commandHelper.DuplicateCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_EditFolderProperties,
                        Action = commandHelper.EditFolderCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_MoveToTrash,
                        Action = commandHelper.MoveToTrashCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_RestoreFromTrash,
                        Action = commandHelper.RestoreFromTrashCommand
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Download,
                        Action = commandHelper.DownloadFilesCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_VersionControl,
                        MenuItems = new ObservableCollection<MenuItem>
                        {
                            new MenuItem
                            {
                                Name = CoreTerms.Menu_Item_CheckOutToEditLock,
                                Action = commandHelper.CheckOutCommand
                            },
                            new MenuItem
                            {
                                Name = CoreTerms.Menu_Item_UndoLockDiscardChanges,
                                Action = commandHelper.UndoCheckOutCommand
                            },
                            new MenuItem
                            {
                                Name = CoreTerms.Menu_Item_CheckInToConfirmChanges,
                                Action = commandHelper.CheckInCommand
                            }
                        }
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Subscribe,
                        Action = commandHelper.SubscribeCommand
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Permissions,
                        Action = commandHelper.PermissionsCommand
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = "Exit",
                        Action = commandHelper.ExitCommand
                    }
                })
            };


            // ShowDrive comes from application settings. A missing or non-boolean value makes
            // TryParse return false, which leaves the entry out.
            if (bool.TryParse(ConfigurationManager.AppSettings["ShowDrive"], out bool showDrive)
                && showDrive)
            {
                // Index 2 places the entry right after Show in Explorer in this variant.
                menu.MenuItems.Insert(2, new MenuItem
                {
                    Name = "Show in BrasaRio Drive",
                    Action = commandHelper.ShowInDriveCommand
                });
            }

            // Stored only in the field; ProcessSelectionChanges swaps it into MenuItems[0] when
            // the selection is not a single document.
            fileFolderMenuItem = menu;
        }

        /// <summary>
        /// Builds the File variant for a single selected document and adds it as the first
        /// top-level menu.
        /// </summary>
        private void ConstructFileMenu()
        {
            fileMenuItem = new MenuItem
            {
                Name = CoreTerms.Menu_Item_File,
                MenuItems = new ObservableCollection<MenuItem>(new Collection<MenuItem>
                {
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_ShowInExplorer,
                        Action = commandHelper.ShowInExplorerCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_QuickLook,
                        Action = commandHelper.QuickLookCommand
                    },
                    copyLinkClipboardMenuItem,
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_MailAsAttachment,
                        Action = commandHelper.MailAsAttachmentCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_AddToFavourites,
                        Action = commandHelper.AddToFavouritesCommand
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_New,
                        MenuItems = new ObservableCollection<MenuItem>
                        {
                            new MenuItem
                            {
                                Name = CoreTerms.Menu_Item_AddExistingFiles,
                                Action = commandHelper.AddExistingFilesCommand
                            },
                            new MenuItem
                            {
                                Name = CoreTerms.Menu_Item_CreateFromDocumentMaster,
                                Action = commandHelper.CreateDocumentFromMasterCommand
                            },
                            new MenuItem
                            {
                                Name = CoreTerms.Menu_Item_NewFolder,
                                Action = commandHelper.NewFolderCommand
                            }
                        }
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Copy,
                        Action = commandHelper.CopyCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Paste,
                        Action = commandHelper.PasteCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Rename,
                        Action = commandHelper.NotImplementedCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Duplicate,
                        Action = commandHelper.DuplicateCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_UpdateDocumentTags,
                        Action = commandHelper.UpdateDocumentTagsCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_MoveToTrash,
                        Action = commandHelper.MoveToTrashCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_RestoreFromTrash,
                        Action = commandHelper.RestoreFromTrashCommand
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Download,
                        Action = commandHelper.DownloadFilesCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_VersionControl,
                        MenuItems = new ObservableCollection<MenuItem>
                        {
                            new MenuItem
                            {
                                Name = CoreTerms.Menu_Item_CheckOutToEditLock,
                                Action = commandHelper.CheckOutCommand
                            },
                            new MenuItem
                            {
                                Name = CoreTerms.Menu_Item_UndoLockDiscardChanges,
                                Action = commandHelper.UndoCheckOutCommand
                            },
                            new MenuItem
                            {
                                Name = CoreTerms.Menu_Item_CheckInToConfirmChanges,
                                Action = commandHelper.CheckInCommand
                            }
                        }
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_VersionHistory,
                        Action = commandHelper.VersionHistoryCommand
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Print,
                        Action = commandHelper.PrintCommand
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Subscribe,
                        Action = commandHelper.SubscribeCommand
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Permissions,
                        Action = commandHelper.PermissionsCommand
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Exit,
                        Action = commandHelper.ExitCommand
                    }
                })
            };



            // Index 1 places the entry right after Show in Explorer. Every later fixed-index
            // insert into this list is then offset by this extra entry.
            if (bool.TryParse(ConfigurationManager.AppSettings["ShowDrive"], out bool showDrive)
                && showDrive)
            {
                fileMenuItem.MenuItems.Insert(1, new MenuItem
                {
                    Name = CoreTerms.Menu_Item_ShowInBrasaRioDrive,
                    Action = commandHelper.ShowInDriveCommand
                });
            }

            // Added first, which puts File at index 0 of MenuItems.
            MenuItems.Add(fileMenuItem);
        }

        /// <summary>
        /// View menu with the navigation and refresh entries.
        /// </summary>
        private void ConstructViewMenu()
        {
            var menu = new MenuItem
            {
                Name = CoreTerms.Menu_Item_View,
                MenuItems = new ObservableCollection<MenuItem>
                {
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Forward,
                        Action = commandHelper.NotImplementedCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Backward,
                        Action = commandHelper.NotImplementedCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Refresh,
                        Action = commandHelper.RefreshCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_RefreshAll,
                        Action = commandHelper.RefreshAllCommand
                    }
                }
            };

            MenuItems.Add(menu);
        }

        /// <summary>
        /// Server menu for connecting, disconnecting and adding a server.
        /// </summary>
        private void ConstructServerMenu()
        {
            var menu = new MenuItem
            {
                Name = CoreTerms.Menu_Item_Server,
                MenuItems = new ObservableCollection<MenuItem>
                {
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Connect,
                        Action = commandHelper.ConnectCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Disconnect,
                        Action = commandHelper.DisConnectCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_NewServer,
                        Action = commandHelper.NewServerCommand
                    }
                }
            };
            MenuItems.Add(menu);
        }

        /// <summary>
        /// Adds an empty Reports menu, which ReconstructReportMenu fills from the server after a
        /// connection.
        /// </summary>
        private void ConstructReportsMenu()
        {
            var menu = new MenuItem
            {
                Name = CoreTerms.Menu_Item_Reports,
                MenuItems = new ObservableCollection<MenuItem>()
            };
            MenuItems.Add(menu);
        }

        /// <summary>
        /// Reapplies stored preferences to the File menu at index 0. Download is added or removed
        /// according to IsAllowViaMenuOption, and the copy-link slot holds the plain or the submenu
        /// entry depending on IsXBrasario. Only the variant shown at that moment is changed.
        /// </summary>
        private async Task CheckPreferences()
        {
            var preferences = await preferencesService.Load();
            // Download is looked up by name, so a repeated call neither duplicates the entry nor
            // fails.
            var item = MenuItems[0].MenuItems.FirstOrDefault(m => m.Name == CoreTerms.Menu_Item_Download);
            if (preferences.IsAllowViaMenuOption && item == null)
            {
                // In the base layout of both variants index 15 is the separator after Restore from
                // trash, so the re-added Download lands just before that separator. Entries
                // inserted earlier shift this position.
                MenuItems[0].MenuItems.Insert(15, new MenuItem
                {
                    Name = CoreTerms.Menu_Item_Download,
                    Action = commandHelper.DownloadFilesCommand
                });
            }

            if (!preferences.IsAllowViaMenuOption && item != null)
            {
                MenuItems[0].MenuItems.Remove(item);
            }

            // First needs a copy-link entry in the shown menu. Both variants are built with one,
            // and the two alternatives share its Name, so it is found whichever one is in place.
            var copyItem = MenuItems[0].MenuItems.First(m => m.Name == CoreTerms.Menu_Item_CopyLinkToClipboard);
            var index = MenuItems[0].MenuItems.IndexOf(copyItem);
            // Assigning through the indexer replaces the entry in place, keeping its position and
            // raising a Replace notification on the collection.
            if (!preferences.IsXBrasario)
            {
                MenuItems[0].MenuItems[index] = copyLinkClipboardMenuItem;
            }
            else
            {
                MenuItems[0].MenuItems[index] = copyLinkXBrasarioMenuItem;
            }
        }
        /// <summary>
        /// Fetches the server's report list when connected and replaces the Reports submenu with
        /// it; when disconnected the submenu is emptied. The list is built before Clear, so the
        /// await finishes before the bound collection changes.
        /// </summary>
        private async Task ReconstructReportMenu(bool isConnected)
        {
            var newMenuItems = new List<MenuItem>();
            if (isConnected)
            {
                // reportsService.List is only called while connected.
                FormReportsMenuItems(await reportsService.List(), newMenuItems);
            }
            
            // If no Reports menu exists, the built items are discarded.
            var reportsMenuItem = MenuItems.FirstOrDefault(m => m.Name == CoreTerms.Menu_Item_Reports);
            if (reportsMenuItem != null)
            {
                reportsMenuItem.MenuItems.Clear();
                newMenuItems.ForEach(reportsMenuItem.MenuItems.Add);
            }
        }

        /// <summary>
        /// Turns a report tree into menu entries recursively, appending them to menuItems. Each
        /// entry's Action comes from CreateReportCommand for that report.
        /// </summary>
        private void FormReportsMenuItems(List<ReportListItem> reportsTree, List<MenuItem> menuItems)
        {
            foreach (var e in reportsTree)
            {
                var menuItemReportName = e.Name;
                var menu = new MenuItem
                {
                    Action = commandHelper.CreateReportCommand(e)
                };
                // A report whose Name contains its DynamicParameter token keeps the raw Name as
                // DynamicTemplate, and its display name gets the token filled in. The document
                // token becomes the no-file placeholder; any other token is treated as a folder
                // token and becomes the root folder's name. For example, 'Files in
                // @{selectedfolder}' with a root folder named Projects shows 'Files in Projects',
                // and 'Files in ' when the tab has no root path.
                if (!string.IsNullOrEmpty(e.DynamicParameter) && e.Name.Contains(e.DynamicParameter))
                {
                    menu.DynamicTemplate = e.Name;
                    menuItemReportName =
                        e.DynamicParameter == SelectedDocumentParameter
                            ? e.Name.Replace(e.DynamicParameter, NoFileSelected)
                            : e.Name.Replace(e.DynamicParameter,
                                tabsService.Value?.RootFolder?.Path != null
                                    ? fileSystemHelper.FolderName(
                                        fileSystemHelper.LocalName(tabsService.Value?.RootFolder))
                                    : string.Empty);
                }

                menu.Name = menuItemReportName;

                // Children produce a submenu only when the list is non-null and non-empty. Each
                // child is built by the same method, so nested dynamic names are filled in the
                // same way.
                if (e.Children?.Any() == true)
                {
                    var paramMenuItems = new List<MenuItem>();
                    FormReportsMenuItems(e.Children, paramMenuItems);
                    menu.MenuItems = new ObservableCollection<MenuItem>(paramMenuItems);
                }
                menuItems.Add(menu);
            }
        }

        /// <summary>
        /// Edit menu with Copy and Paste, bound to the same commands as the File entries.
        /// </summary>
        private void ConstructEditMenu()
        {
            var menu = new MenuItem
            {
                Name = CoreTerms.Menu_Item_Edit,
                MenuItems = new ObservableCollection<MenuItem>()
                {
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Copy,
                        Action = commandHelper.CopyCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Paste,
                        Action = commandHelper.PasteCommand
                    }
                }
            };

            MenuItems.Add(menu);
        }

        /// <summary>
        /// Swaps the Admin menu between the default and full variants. Both share a Name, so the
        /// current one is found by name and replaced at the same index.
        /// </summary>
        private void ReconstructAdminMenu(bool isConnected)
        {
            var currentAdminMenu = MenuItems.FirstOrDefault(m => m.Name == CoreTerms.Menu_Item_Admin);
            // The full variant is used only when connected and the context reports an admin user.
            if (isConnected && context.IsAdmin && currentAdminMenu != null)
            {
                MenuItems[MenuItems.IndexOf(currentAdminMenu)] = fullAdminMenu;
            }

            // Any other case falls back to the default variant, for example on disconnect or for a
            // non-admin user.
            if (!isConnected || !context.IsAdmin)
            {
                MenuItems[MenuItems.IndexOf(currentAdminMenu)] = defaultAdminMenu;
            }
        }

        /// <summary>
        /// Builds both Admin variants once and adds only the default one; ReconstructAdminMenu
        /// swaps in the full one. Because the same instances are reused, label changes that
        /// SetAdminFolderNames makes in fullAdminMenu persist across swaps.
        /// </summary>
        private void ConstructAdminMenu()
        {
            defaultAdminMenu = new MenuItem
            {
                Name = CoreTerms.Menu_Item_Admin,
                MenuItems = new ObservableCollection<MenuItem>
                {
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_ChangeMyPassword,
                        Action = commandHelper.ChangePasswordCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_EmptyMyTrash,
                        Action = commandHelper.EmptyTrashcanCommand
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Preferences,
                        Action = commandHelper.PreferencesCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_ExtensionManager,
                        Action = commandHelper.ExtensionManagerCommand
                    },
                }
            };
            // On top of the default entries, the full variant holds the admin and user folder
            // toggles, Users and groups, and the licence, template, tag and email server managers.
            fullAdminMenu = new MenuItem
            {
                Name = CoreTerms.Menu_Item_Admin,
                MenuItems = new ObservableCollection<MenuItem>
                {
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_ChangeMyPassword,
                        Action = commandHelper.ChangePasswordCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_EmptyMyTrash,
                        Action = commandHelper.EmptyTrashcanCommand
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_ShowAdminFolders,
                        Action = commandHelper.ShowAdminFoldersCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_ShowUserFolders,
                        Action = commandHelper.ShowEveryFolderCommand
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_UsersAndGroups,
                        Action = commandHelper.UsersAndGroupsCommand
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_LicenceManager,
                        Action = commandHelper.LicenceManagerCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_TemplateManager,
                        Action = commandHelper.TemplateManagerRelayCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_TagManager,
                        Action = commandHelper.TagManagerCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_EmailServerConfiguration,
                        Action = commandHelper.EmailServerConfigurationCommand
                    },
                    new MenuSeparator(),
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Preferences,
                        Action = commandHelper.PreferencesCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_ExtensionManager,
                        Action = commandHelper.ExtensionManagerCommand
                    },
                }
            };

            // Admin starts as the default variant until a connected ConnectionChanged message
            // arrives for an admin user.
            MenuItems.Add(defaultAdminMenu);
        }

        /// <summary>
        /// Help menu with About and Help entries.
        /// </summary>
        private void ConstructHelpMenu()
        {
            var menu = new MenuItem
            {
                Name = CoreTerms.Menu_Item_Help,
                MenuItems = new ObservableCollection<MenuItem>
                {
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_AboutBrasaRio,
                        Action = commandHelper.AboutCommand
                    },
                    new MenuItem
                    {
                        Name = CoreTerms.Menu_Item_Help,
                        Action = commandHelper.HelpCommand
                    }
                }
            };

            MenuItems.Add(menu);
        }

        /// <summary>
        /// Handles a selection change in the active tab. It refreshes report names, shows Delete
        /// only inside the trash, and picks the File variant that fits the selection.
        /// </summary>
        private void ProcessSelectionChanges()
        {
            var activeSelection = tabsService.Value.ActiveSelection;
            ProcessSelectionReports(activeSelection);
            // Delete is removed from the File variant shown before the swap below; Remove does
            // nothing if it is not there.
            MenuItems[0].MenuItems.Remove(deleteMenuItem);
            // A root path under /Trash/ gets Delete at index 12, right after Duplicate in the base
            // layout.
            if (tabsService.Value.RootFolder.Path != null
                && tabsService.Value.RootFolder.Path.StartsWith("/Trash/"))
            {
                MenuItems[0].MenuItems.Insert(12, deleteMenuItem);
            }

            // Exactly one selected document shows the document variant. Any other selection,
            // whether none, several or a single folder, shows the folder variant. Setting
            // MenuItems[0] replaces the top-level File entry in place.
            if (activeSelection.Count == 1 && activeSelection[0].Type == ObjectType.Document)
            {
                MenuItems[0] = fileMenuItem;
                return;
            }

            MenuItems[0] = fileFolderMenuItem;
        }

        /// <summary>
        /// Rewrites the names of Reports entries whose templates contain the document or folder
        /// token, using the active selection. Only direct children of the Reports menu are
        /// collected, so nested report entries keep the names they got when the menu was built.
        /// </summary>
        private void ProcessSelectionReports(ObservableCollection<ListViewItemElement> activeSelection)
        {
            var reportsMenuItem = MenuItems.FirstOrDefault(m => m.Name == CoreTerms.Menu_Item_Reports);
            if (reportsMenuItem != null)
            {
                // Keys are the entries' current positions, so UpdateDynamicMenu can put each entry
                // back where it was.
                var dynamicDocumentMenus = reportsMenuItem.MenuItems
                    .Where(m => m.DynamicTemplate?.Contains(SelectedDocumentParameter) ?? false)
                    .ToDictionary(m => reportsMenuItem.MenuItems.IndexOf(m));
                var dynamicFolderMenus = reportsMenuItem.MenuItems
                    .Where(m => m.DynamicTemplate?.Contains(SelectedFolderParameter) ?? false)
                    .ToDictionary(m => reportsMenuItem.MenuItems.IndexOf(m));

                // When the active tab has no root path, no names are changed.
                if (tabsService.Value.RootFolder.Path != null)
                {
                    var directoryName = fileSystemHelper.FolderName(fileSystemHelper.LocalName(tabsService.Value.RootFolder));
                    // With one selected document, the folder token becomes its parent folder's
                    // name and the document token becomes its own name. With one selected folder,
                    // the folder token becomes that folder's name and the document token the
                    // no-file placeholder.
                    if (activeSelection.Count == 1)
                    {
                        var selectedItem = activeSelection[0];
                        if (selectedItem.Type == ObjectType.Document)
                        {
                            var directoryNameFile = fileSystemHelper.FolderName(fileSystemHelper.LocalName(selectedItem.Parent));
                            UpdateDynamicMenu(reportsMenuItem, dynamicFolderMenus, SelectedFolderParameter, directoryNameFile);
                            UpdateDynamicMenu(reportsMenuItem, dynamicDocumentMenus, SelectedDocumentParameter, selectedItem.Name);
                        }
                        else
                        {
                            UpdateDynamicMenu(reportsMenuItem, dynamicFolderMenus, SelectedFolderParameter, selectedItem.Name);
                            UpdateDynamicMenu(reportsMenuItem, dynamicDocumentMenus, SelectedDocumentParameter, NoFileSelected);
                        }
                    }
                    else
                    {
                        // With no selection or several items selected, the folder token becomes
                        // the root folder's name and the document token the no-file placeholder.
                        UpdateDynamicMenu(reportsMenuItem, dynamicFolderMenus, SelectedFolderParameter, directoryName);
                        UpdateDynamicMenu(reportsMenuItem, dynamicDocumentMenus, SelectedDocumentParameter, NoFileSelected);
                    }
                }
            }
        }

        /// <summary>
        /// Loads UI preferences and relabels the two folder-visibility toggles in the shown Admin
        /// menu as Show or Hide to match them. The toggles are found by their command reference
        /// because their labels change. While the default Admin menu is shown, neither toggle is
        /// found and nothing changes.
        /// </summary>
        private async Task SetAdminFolderNames()
        {
            // Overwrites the cached uiPreferences field with the freshly loaded values.
            uiPreferences = await uiPreferencesService.Load();

            var adminMenu = MenuItems.FirstOrDefault(m => m.Name == CoreTerms.Menu_Item_Admin);
            var adminFolder = adminMenu?.MenuItems.FirstOrDefault(m => m.Action == commandHelper.ShowAdminFoldersCommand);
            var everyFolder = adminMenu?.MenuItems.FirstOrDefault(m => m.Action == commandHelper.ShowEveryFolderCommand);

            // Each toggle is replaced by a new MenuItem at the same index rather than renamed, so
            // the collection raises a Replace notification. IsSelected mirrors the preference
            // value.
            if (uiPreferences.ShownFolders.ShowAdmin)
            {
                if (adminFolder != null && adminFolder.Name != CoreTerms.Menu_Item_HideAdminFolders)
                {
                    MenuItems[MenuItems.IndexOf(adminMenu)].MenuItems[adminMenu.MenuItems.IndexOf(adminFolder)] =
                        new MenuItem
                        {
                            Name = "Hide Admin Folders", IsSelected = true,
                            Action = commandHelper.ShowAdminFoldersCommand
                        };
                }
            }
            else
            {
                if (adminFolder != null && adminFolder.Name != CoreTerms.Menu_Item_ShowAdminFolders)
                {
                    MenuItems[MenuItems.IndexOf(adminMenu)].MenuItems[adminMenu.MenuItems.IndexOf(adminFolder)] =
                        new MenuItem
                        {
                            Name = "Show Admin Folders", IsSelected = false,
                            Action = commandHelper.ShowAdminFoldersCommand
                        };
                }
            }

            if (uiPreferences.ShownFolders.ShowEvery)
            {
                if (everyFolder != null && everyFolder.Name != CoreTerms.Menu_Item_HideUserFolders)
                {
                    MenuItems[MenuItems.IndexOf(adminMenu)].MenuItems[adminMenu.MenuItems.IndexOf(everyFolder)] =
                        new MenuItem
                        {
                            Name = "Hide User Folders", IsSelected = true,
                            Action = commandHelper.ShowEveryFolderCommand
                        };
                    OnNotifyPropertyChanged(nameof(MenuItems));
                }
            }
            else
            {
                if (everyFolder != null && everyFolder.Name != CoreTerms.Menu_Item_ShowUserFolders)
                {
                    MenuItems[MenuItems.IndexOf(adminMenu)].MenuItems[adminMenu.MenuItems.IndexOf(everyFolder)] =
                        new MenuItem
                        {
                            Name = "Show User Folders", IsSelected = false,
                            Action = commandHelper.ShowEveryFolderCommand
                        };
                }
            }
        }

        /// <summary>
        /// Renames each dynamic entry from its template and puts it back at its recorded index.
        /// Removing and inserting at the same index leaves the count and all other positions
        /// unchanged, so the recorded indexes stay valid through the loop, and the collection
        /// raises change events that refresh bound menus. The name is always rebuilt from
        /// DynamicTemplate, so earlier values never pile up: 'Report for @{selecteddocument}' with
        /// the value 'a.txt' gives 'Report for a.txt' on every call.
        /// </summary>
        private void UpdateDynamicMenu(MenuItem parentMenu, Dictionary<int, MenuItem> dynamicMenus, string parameter, string value)
        {
            foreach(var dynamicMenu in dynamicMenus)
            {
                parentMenu.MenuItems.RemoveAt(dynamicMenu.Key);
                dynamicMenu.Value.Name = dynamicMenu.Value.DynamicTemplate.Replace(parameter, value);
                parentMenu.MenuItems.Insert(dynamicMenu.Key, dynamicMenu.Value);
            }
        }

        /// <summary>
        /// Enables or disables the whole bar. It is set false on a disconnect request or while a
        /// plugin expander is open, and true on connection or when the expander closes.
        /// </summary>
        public bool IsEnabled
        {
            get => isEnabled;
            // Every assignment raises a change notification, even when the value is unchanged.
            set
            {
                isEnabled = value;
                OnNotifyPropertyChanged(nameof(IsEnabled));
            }
        }
    }
}
