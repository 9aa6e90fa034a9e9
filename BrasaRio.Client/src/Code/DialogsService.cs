/*
 * Opens, closes and routes dialogs for the WPF client, running each public entry point on the
 * application dispatcher so any thread may call it. A Dialog value selects a view model resolved
 * from the Autofac lifetime scope, optionally with caller data bound to a constructor argument
 * named parameters, which the Caliburn.Micro window manager then shows owned by the shell window.
 * Quick look keeps one static non-modal window until it deactivates, and general notifications
 * become hub messages instead of windows.
 */
using Autofac;
using Caliburn.Micro;
using BrasaRio.Client.Components.Shell;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Dialogs;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Dialogs;
using BrasaRio.Client.Helpers;
using BrasaRio.Services.Models;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Services.Abstracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
namespace BrasaRio.Client.Code;

public class DialogsService : IDialogsService
   {
   /// <summary>
   /// Static, so the single quick look window is shared by every DialogsService instance; null
   /// means no window is open, and QuickLookViewModel_Deactivated resets it so the next request
   /// builds a new one.
   /// </summary>
   private static QuickLookViewModel quickLookViewModel;

   private readonly IMessageHub messageHub;
   private readonly IUiPreferencesService uiPreferencesService;
   private readonly IWindowManager windowManager;
   private readonly ILifetimeScope scope;

   /// <summary>
   /// Evaluated synchronously on the dispatcher because OwnedWindows belongs to the UI thread; with
   /// no main window the lifted comparison of null with 0 yields false.
   /// </summary>
   public bool HasOpenedDialogs =>
      Application.Current.Dispatcher.Invoke(() => Application.Current.MainWindow?.OwnedWindows.Count > 0);

   public DialogsService(IMessageHub messageHub, IUiPreferencesService uiPreferencesService, IWindowManager windowManager, ILifetimeScope scope)
      {
      this.messageHub = messageHub;
      this.uiPreferencesService = uiPreferencesService;
      this.windowManager = windowManager;
      this.scope = scope;

      // Publishes this instance to the static locator so code without injection can reach dialogs;
      // constructing another instance replaces the previous one there.
      ServiceProviders.Dialogs = this;
      }

   /// <summary>
   /// Handles dialogs whose view models need no caller data. Dispatcher.Invoke is synchronous, so
   /// the caller waits until the view model has been handed to ShowDialog, and exceptions raised
   /// inside, such as NotSupportedException for an unlisted value, propagate back to the caller.
   /// </summary>
   public void Open(Dialog dialog)
      {
      Application.Current.Dispatcher.Invoke(() =>
      {
         BaseDialogViewModel vm;
         switch (dialog)
            {
            case Dialog.About: vm = scope.Resolve<AboutViewModel>(); break;
            case Dialog.CreateDocumentView: vm = scope.Resolve<CreateDocumentViewModel>(); break;
            // Subscribe is also handled by the parameterised overload, so the view model can
            // be resolved either with or without parameters.
            case Dialog.Subscribe: vm = scope.Resolve<Core.Concrete.Dialogs.SubscribeViewModel>(); break;
            case Dialog.ChangeMyPassword: vm = scope.Resolve<ChangeMyPasswordViewModel>(); break;
            case Dialog.LicenceManager: vm = scope.Resolve<Core.Concrete.Dialogs.LicenceManagerViewModel>(); break;
            case Dialog.EmailServerConfiguration: vm = scope.Resolve<EmailServerConfigurationViewModel>(); break;
            case Dialog.UsersAndGroups: vm = scope.Resolve<UsersAndGroupsViewModel>(); break;
            case Dialog.TemplateManager: vm = scope.Resolve<TemplateManagerViewModel>(); break;
            case Dialog.TagManager: vm = scope.Resolve<TagManagerViewModel>(); break;
            case Dialog.AutoUpdate: vm = scope.Resolve<AutoUpdateViewModel>(); break;
            case Dialog.DownloadUpdate: vm = scope.Resolve<DownloadUpdateViewModel>(); break;
            default: throw new NotSupportedException(string.Format("Dialog is not yet supported '{0}'!", dialog));
            }

         ShowDialog(vm);
      });
      }

   /// <summary>
   /// Same dispatch as the parameterless overload, but each case passes the caller data as an
   /// Autofac NamedParameter, which binds only to a constructor argument named parameters. The two
   /// overloads cover different Dialog values; only Subscribe appears in both.
   /// </summary>
   public void Open<T>(Dialog dialog, T parameters)
      {
      Application.Current.Dispatcher.Invoke(() =>
      {
         BaseDialogViewModel vm;
         switch (dialog)
            {
            case Dialog.Connect: vm = scope.Resolve<ConnectionDetailsViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.ProgressUI: vm = scope.Resolve<ProgressUIViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.UpdateDocumentTags: vm = scope.Resolve<UpdateDocumentTagsViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.UpdateAllDocumentsTags: vm = scope.Resolve<UpdateAllDocumentsTagsViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.OpenFileConfirmation: vm = scope.Resolve<OpenFileConfirmationViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.CheckoutOpen: vm = scope.Resolve<CheckOutViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.RenameFavourites: vm = scope.Resolve<RenameFavouritesViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.Subscribe: vm = scope.Resolve<Core.Concrete.Dialogs.SubscribeViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.Preferences: vm = scope.Resolve<PreferencesViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.AddTags: vm = scope.Resolve<AddTagsViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.Confirmation: vm = scope.Resolve<ConfirmationViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.RepromptPasswordViewModel: vm = scope.Resolve<RepromptPasswordViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.LogoConfirmation: vm = scope.Resolve<LogoConfirmationViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.LogoInformation: vm = scope.Resolve<LogoInformationViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.Information: vm = scope.Resolve<InformationViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.CheckInUnchanged: vm = scope.Resolve<CheckInUnchangedViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.UndoLockOfChanged: vm = scope.Resolve<UndoLockOfChangedViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.RenameDocument: vm = scope.Resolve<RenameDocumentViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.VersionHistory: vm = scope.Resolve<VersionHistoryViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.EditFolder: vm = scope.Resolve<EditFolderViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.EditShare: vm = scope.Resolve<EditShareViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.CannotRestore: vm = scope.Resolve<CannotRestoreViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.FolderColumns: vm = scope.Resolve<FolderColumnsViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.SaveView: vm = scope.Resolve<SaveViewViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.RenameView: vm = scope.Resolve<RenameViewViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.Permissions: vm = scope.Resolve<PermissionsViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.FileInUseWarning: vm = scope.Resolve<FileInUseWarningViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.OverwriteFile: vm = scope.Resolve<OverwriteFileViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.SearchFile: vm = scope.Resolve<SearchFileViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.SaveAs: vm = scope.Resolve<SaveAsViewModel>(new NamedParameter("parameters", parameters)); break;
            // Quick look returns early instead of reaching ShowDialog, because it uses its own
            // non-modal window managed by ShowQuickLook rather than an owned dialog.
            case Dialog.QuickLook:
               ShowQuickLook(parameters as QuickLookParameters);
               return;
            case Dialog.Report: vm = scope.Resolve<ReportViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.ReportParameters: vm = scope.Resolve<ReportParametersViewModel>(new NamedParameter("parameters", parameters)); break;
            // Notifications show in the shell's notification area (NotificationGeneralViewModel),
            // not as a dialog.
            case Dialog.GeneralNotification:
               // The as cast tolerates null or another type: Title and Message are then published
               // as null rather than throwing.
               var notification = parameters as NotificationParameters;
               messageHub.Publish(new ShowNotificationRequested { Type = NotificationType.General, Title = notification?.Title, Message = notification?.Message });
               return;
            case Dialog.LoadError: vm = scope.Resolve<LoadErrorViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.LoadResult: vm = scope.Resolve<LoadResultViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.ExtensionManager: vm = scope.Resolve<ExtensionManagerViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.AddPlugin: vm = scope.Resolve<AddPluginViewModel>(new NamedParameter("parameters", parameters)); break;
            case Dialog.ChooseOption: vm = scope.Resolve<ChooseOptionViewModel>(new NamedParameter("parameters", parameters)); break;
            // Unlike the parameterless overload, the message text here comes from a localised
            // resource string formatted with the dialog value.
            default: throw new NotSupportedException(string.Format(ClientTerms.MainAdapter_Message_DialogIsNotYetSupported, dialog));
            }

         ShowDialog(vm);
      });
      }

   /// <summary>
   /// Acts only when Show is true. The first request creates and shows the window with saved or
   /// default bounds and hooks deactivation; later requests while it is open just push the new item
   /// into the existing view model.
   /// </summary>
   private void ShowQuickLook(QuickLookParameters parameters)
      {
      if (parameters.Show)
         {
         if (quickLookViewModel is null)
            {
            // Blocks on the preferences task with Result, so the window is created only once the
            // bounds are known.
            var bounds = LoadUiPreferences().Result;

            quickLookViewModel = scope.Resolve<QuickLookViewModel>(new NamedParameter("parameters", bounds));
            // Pairs with the handler that nulls the static field, so closing the window lets the
            // next request recreate it.
            quickLookViewModel.Deactivated += QuickLookViewModel_Deactivated;
            windowManager.ShowWindow(quickLookViewModel);
            }

         if (parameters.Show || quickLookViewModel.IsActive)
            quickLookViewModel.SetItemAsync(parameters.Item, parameters.ItemName);
         }
      }

   /// <summary>
   /// Returns the saved quick look bounds unless the helper reports them null or empty, in which
   /// case a default of 900 high by 695 wide is used.
   /// </summary>
   private async Task<WindowBounds> LoadUiPreferences()
      {
      var preferences = await uiPreferencesService.Load();

      if (!WindowBoundsHelper.BoundsIsNullOrEmpty(preferences.QuickLookBounds))
         return preferences.QuickLookBounds;

      return new WindowBounds { Height = 900, Width = 695 };
      }

   /// <summary>
   /// Only forgets the view model; it returns a completed task because there is no asynchronous
   /// work.
   /// </summary>
   private Task QuickLookViewModel_Deactivated(object sender, DeactivationEventArgs e)
      {
      quickLookViewModel = null;
      return Task.CompletedTask;
      }

   /// <summary>
   /// Every standard dialog passes through here: a ClearSearch tab request is published on the hub
   /// first, then the window manager shows the view model with the settings dictionary.
   /// </summary>
   private void ShowDialog(BaseDialogViewModel dialogViewModel)
      {
      messageHub.Publish(new TabChangeRequest { Action = TabAction.ClearSearch });
      // Caliburn.Micro applies settings entries to matching window properties, so this sets
      // Window.Owner to the shell; if no ShellView is open the owner is null.
      Dictionary<string, object> settings = new Dictionary<string, object> { { "Owner", GetShellWindow() } };
      windowManager.ShowDialog(dialogViewModel, null, settings);
      }

   /// <summary>
   /// Scans the open application windows and returns the first ShellView, or null when none exists.
   /// </summary>
   private Window GetShellWindow()
      {
      foreach (Window window in Application.Current.Windows)
         if (window is ShellView)
            {
            return window;
            }

      return null;
      }

   /// <summary>
   /// Closes every open window whose DataContext is this exact view model instance, a reference
   /// comparison since both sides are typed as object, so a view model bound to several windows
   /// closes them all.
   /// </summary>
   public void CloseDialog(BaseDialogViewModel dialogViewModel)
      {
      Application.Current.Dispatcher.Invoke(() =>
      {
         lock (Application.Current.Windows.SyncRoot)
            {
            for (int i = 0; i < Application.Current.Windows.Count; i++)
               {
               Window window = Application.Current.Windows[i];
               if (window?.DataContext == dialogViewModel)
                  window?.Close();
               }
            }
      });
      }

   /// <summary>
   /// Wrappers that route to the parameterised Open, so a notification ends up as a hub message,
   /// not a window.
   /// </summary>
   public void Notification(NotificationParameters parameters)
      {
      Open(Dialog.GeneralNotification, parameters);
      }

   public void Confirmation(ConfirmationParameters parameters)
      {
      Open(Dialog.Confirmation, parameters);
      }

   public void Information(InformationParameters parameters)
      {
      Open(Dialog.Information, parameters);
      }

   /// <summary>
   /// Queues the action on the dispatcher and awaits the returned operation, so the task completes
   /// after the action runs; a null action returns at once.
   /// </summary>
   public async Task ExecuteInUIContextAsync(Action action)
      {
      if (action != null)
         await Application.Current.Dispatcher.BeginInvoke(action);
      }

   /// <summary>
   /// Synchronous counterpart that blocks the caller until the dispatcher has run the action; null
   /// is ignored.
   /// </summary>
   public void ExecuteInUIContext(Action action)
      {
      if (action != null)
         Application.Current.Dispatcher.Invoke(action);
      }
   }
