/*
 * Edits the change-notification subscriptions for one document or folder. On construction the
 * current subscription flags are loaded in the background and mapped onto a fixed list of options,
 * one list for documents and another for folders. Save ORs the selected options into one
 * SubscriptionType and stores it through the subscriptions service. It then closes the dialog and
 * publishes left-bar and list-view refresh requests. SubscriptionSettings stays null until loading
 * finishes, and Save does nothing while it is null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class SubscribeViewModel : BaseDialogViewModel
    {
        private readonly ISubscriptionsService subscriptionsService;
        private readonly IMessageHub messageHub;

        private ObservableCollection<SubscriptionSetting> subscriptionSettings;

        public ObservableCollection<SubscriptionSetting> SubscriptionSettings
        {
            get => subscriptionSettings;

            set
            {
                subscriptionSettings = value;
                OnNotifyPropertyChanged(nameof(SubscriptionSettings));
            }
        }

        public SpinnerViewModel SpinnerModel { get; set; }

        public ICommand Cancel { get; }

        public ICommand Save { get; }

        public BlockScreenViewModel BlockScreenModel { get; set; }

        /// <summary>
        /// These are the options shown for a document. Each row maps one checkbox to a single
        /// SubscriptionType flag, and all rows start unselected.
        /// </summary>
        private readonly ObservableCollection<SubscriptionSetting> documentSettings =
            new ObservableCollection<SubscriptionSetting>
            {
                new SubscriptionSetting
                {
                    IsSelected = false,
                    Description = CoreTerms.Subscribe_Decription_NotifyFileUpdated,
                    SubscriptionType = SubscriptionType.DocumentUpdated
                },

                new SubscriptionSetting
                {
                    IsSelected = false,
                    Description = CoreTerms.Subscribe_Decription_NotifyFileDeleted,
                    SubscriptionType = SubscriptionType.DocumentDeleted
                }
            };

        /// <summary>
        /// These are the options shown for a folder. NotifyRecursively is offered only here,
        /// alongside the added, updated and deleted flags.
        /// </summary>
        private readonly ObservableCollection<SubscriptionSetting> folderSettings =
            new ObservableCollection<SubscriptionSetting>
            {
                new SubscriptionSetting
                {
                    IsSelected = false,
                    Description = CoreTerms.Subscribe_Decription_NotifyNewFolders,
                    SubscriptionType = SubscriptionType.FolderAdded
                },

                new SubscriptionSetting
                {
                    IsSelected = false,
                    Description = CoreTerms.Subscribe_Decription_NotifyNewFiles,
                    SubscriptionType = SubscriptionType.DocumentAdded
                },

                new SubscriptionSetting
                {
                    IsSelected = false,
                    Description = CoreTerms.Subscribe_Decription_NotifyUpdatedFiles,
                    SubscriptionType = SubscriptionType.DocumentUpdated
                },

                new SubscriptionSetting
                {
                    IsSelected = false,
                    Description = CoreTerms.Subscribe_Decription_NotifyDeletedFiles,
                    SubscriptionType = SubscriptionType.DocumentDeleted
                },

                new SubscriptionSetting
                {
                    IsSelected = false,
                    Description = CoreTerms.Subscribe_Decription_ApplySettings,
                    SubscriptionType = SubscriptionType.NotifyRecursively
                }
            };

        /// <summary>
        /// The dialog and tab services arrive as Lazy and are resolved only when first used, inside
        /// the commands or after loading.
        /// </summary>
        public SubscribeViewModel(Lazy<IDialogsService> dialogsService, ObjectDescriptor parameters, ISubscriptionsService subscriptionsService,
            SpinnerViewModel spinnerModel, BlockScreenViewModel blockScreenModel, ICommandProvider commandProvider, IMessageHub messageHub, Lazy<ITabsService> tabsService)
        {
            this.subscriptionsService = subscriptionsService;
            this.messageHub = messageHub;
            this.SpinnerModel = spinnerModel;
            this.BlockScreenModel = blockScreenModel;
            Cancel = commandProvider.CreateRelayCommand(o => dialogsService.Value.CloseDialog(this));

            Save = commandProvider.CreateRelayCommand(async o =>
            {
                // Null means the background load has not finished or has failed, so there is
                // nothing to save.
                if (SubscriptionSettings == null)
                {
                    return;
                }

                SpinnerModel.IsBusy = true;
                BlockScreenModel.IsBusy = true;
                try
                {
                    // Settings are stored and their own left-bar request is published before the
                    // dialog closes. The two requests below then follow, the second being a
                    // list-view refresh for the active tab, or Guid.Empty when none is active.
                    await SaveSettings(parameters);
                    dialogsService.Value.CloseDialog(this);

                    messageHub.Publish(new LeftBarUpdateRequest(LeftBarCollection.Subscriptions));

                    messageHub.Publish(new RefreshRequested
                        {
                            TabId = tabsService.Value.ActiveTabId ?? Guid.Empty,
                            RefreshTarget = RefreshPanels.ListView
                        }
                    );
                }
                finally
                {
                    SpinnerModel.IsBusy = false;
                    BlockScreenModel.IsBusy = false;
                }
            });

            // Loading runs in the background so the constructor returns at once;
            // SubscriptionSettings is null until it finishes. A failed load is reported and closes
            // the dialog, as there is nothing to edit.
            Task.Run(async () =>
            {
                // The busy flags are set from the background task and cleared in finally whether
                // loading succeeds or fails.
                SpinnerModel.IsBusy = true;
                BlockScreenModel.IsBusy = true;
                try
                {
                    await FormPossibleSettings(parameters);
                }
                catch (Exception e)
                {
                    messageHub.Publish(new ErrorMessage { Exception = e });
                    dialogsService.Value.CloseDialog(this);
                }
                finally
                {
                    SpinnerModel.IsBusy = false;
                    BlockScreenModel.IsBusy = false;
                }
            });
        }

        /// <summary>
        /// Awaits the stored flags for the object, then replaces SubscriptionSettings, which raises
        /// PropertyChanged so the bound list appears.
        /// </summary>
        private async Task FormPossibleSettings(ObjectDescriptor objectDescriptor)
        {
            SubscriptionSettings?.Clear();

            // The object's Type decides whether the document list or the folder list is used for
            // mapping.
            SubscriptionSettings =
                MappedSubscriptionSettings(await subscriptionsService.Load(objectDescriptor), objectDescriptor.Type);
        }

        private ObservableCollection<SubscriptionSetting> MappedSubscriptionSettings(
            SubscriptionType subscriptionType, ObjectType objectType)
        {
            // Returns the field list itself rather than a new collection, so the IsSelected values
            // set here are the ones the view binds to and that GetNewSubscriptionType later reads.
            var collection = objectType == ObjectType.Document ? documentSettings : folderSettings;

            foreach (var setting in collection)
            {
                // HasFlag requires every bit of the row's flag to be set in the loaded value. For
                // example, a folder loaded with DocumentAdded | DocumentDeleted selects the
                // new-files and deleted-files rows. Rows without a match are left as they were,
                // not set to false.
                if (subscriptionType.HasFlag(setting.SubscriptionType))
                {
                    setting.IsSelected = true;
                }
            }

            return collection;
        }

        private async Task SaveSettings(ObjectDescriptor objectDescriptor)
        {
            var newSubscriptionType = GetNewSubscriptionType();

            await subscriptionsService.Save(new List<Subscription>
            {
                new Subscription
                {
                    ObjectDescriptor = objectDescriptor,
                    SubscriptionType = newSubscriptionType
                }
            });

            // A result of None is announced as removal of the object's path from the subscriptions
            // list; any other result sends the request without ChangedObjects.
            var leftBarUpdateRequest = new LeftBarUpdateRequest
            {
                Collection = LeftBarCollection.Subscriptions,
                ChangedObjects = newSubscriptionType == SubscriptionType.None
                    ? new List<ChangedItem> {new ChangedItem {Path = objectDescriptor.Path, IsRemoved = true}}
                    : null
            };

            messageHub.Publish(leftBarUpdateRequest);
        }

        private SubscriptionType GetNewSubscriptionType()
        {
            var subscriptionType = SubscriptionType.None;
            // Folds every selected row into one value: the first selected flag replaces None and
            // later ones are ORed in. Selecting the updated and deleted rows yields
            // DocumentUpdated | DocumentDeleted, and selecting none yields None.
            foreach (var subscriptionSetting in SubscriptionSettings)
            {
                if (subscriptionSetting.IsSelected)
                {
                    if (subscriptionType == SubscriptionType.None)
                    {
                        subscriptionType = subscriptionSetting.SubscriptionType;
                    }
                    else
                    {
                        subscriptionType |= subscriptionSetting.SubscriptionType;
                    }
                }
            }

            return subscriptionType;
        }
    }
}
