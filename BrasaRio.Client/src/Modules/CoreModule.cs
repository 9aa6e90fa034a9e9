/*
 * Registers the client's view models and UI helpers with Autofac when the module is added to a
 * ContainerBuilder. Each type is registered as its own concrete type, so consumers ask for the
 * class itself rather than an interface. Types marked SingleInstance are created once per
 * container and shared by every consumer, so state set through one reference is seen by all. The
 * rest use Autofac's default of one new instance per resolve. Shell parts such as the top bar,
 * menu and footer are shared this way, while tabs, panels and dialogs start fresh each time they
 * are resolved.
 */
using Autofac;
using BrasaRio.Client.Components.Main;
using BrasaRio.Client.Core.Concrete.Components;
using BrasaRio.Client.Core.Concrete.Components.Footer;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.Components.Tab.LeftBar;
using BrasaRio.Client.Core.Concrete.Components.PDFViewer;
using BrasaRio.Client.Core.Concrete.Components.TopBar;
using BrasaRio.Client.Core.Concrete.Dialogs;
using BrasaRio.Client.Core.Concrete.DialogsControls;
using BrasaRio.Client.Core.Concrete.Helpers;

namespace BrasaRio.Client.Modules
{
    /// <summary>
    /// Autofac module grouping the UI-layer registrations; it has an effect only once it is passed
    /// to RegisterModule on a builder.
    /// </summary>
    public class CoreModule : Module
    {
        /// <summary>
        /// Autofac calls this once while the container is being built. If a type is registered
        /// twice across modules, Autofac by default resolves the last registration.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Components
            builder.RegisterType<MainViewModel>()
                .SingleInstance();

            // Shared singletons like the main view model: every view that injects the top bar,
            // toolbar or menu gets the same object, so their bound state stays in sync.
            builder.RegisterType<TopBarViewModel>()
                .SingleInstance();
            builder.RegisterType<ToolbarViewModel>()
                .SingleInstance();
            builder.RegisterType<MenuViewModel>()
                .SingleInstance();

            // Search is a single shared instance, so a query entered in one place is visible to
            // everything else that resolves it.
            builder.RegisterType<SearchViewModel>()
                .SingleInstance();

            builder.RegisterType<FooterViewModel>()
                .SingleInstance();

            //tab
            builder.RegisterType<SpinnerSwirlViewModel>();
            // No lifetime is given, so each injection builds a new spinner, overlay or progress
            // bar. Two tabs resolving them never share busy state.
            builder.RegisterType<SpinnerViewModel>();
            builder.RegisterType<BlockScreenViewModel>();
            builder.RegisterType<ProgressBarViewModel>();
            builder.RegisterType<DocumentPreviewModel>();

            // Each resolve creates a separate tab view model, so opening another tab does not
            // reuse or overwrite an existing tab's state.
            builder.RegisterType<TabViewModel>();
            builder.RegisterType<ViewsTabViewModel>();

            //topbar
            builder.RegisterType<ConnectionPanelViewModel>();
            // Connection and history panels are built anew per resolve, unlike the singleton top
            // bar that presumably hosts them.
            builder.RegisterType<HistoryPanelViewModel>();

            //tab
            builder.RegisterType<DetailsPanelViewModel>();

            //left bar
            builder.RegisterType<LeftBarViewModel>();
            // Left-bar pieces are per-dependency, so each consumer gets its own bottom bar and
            // collapse button instance.
            builder.RegisterType<BottomBarViewModel>();
            builder.RegisterType<CollapseLeftBarButtonViewModel>();
            //listview
            builder.RegisterType<ListViewViewModel>();

            //advancedSearch
            builder.RegisterType<AdvancedSearchViewModel>();
            // The advanced-search tab view models are created per resolve, like the advanced
            // search view model itself.
            builder.RegisterType<BrasaRioTabViewModel>();
            builder.RegisterType<SharesTabViewModel>();

            // dialogs
            builder.RegisterType<AboutViewModel>();
            // Dialog view models are all per-dependency, so reopening a dialog starts from a
            // freshly constructed object rather than values left by the previous use.
            builder.RegisterType<AutoUpdateViewModel>();
            builder.RegisterType<DownloadUpdateViewModel>();
            builder.RegisterType<CreateDocumentViewModel>();
            builder.RegisterType<EditFolderViewModel>();
            builder.RegisterType<UpdateDocumentTagsViewModel>();
            builder.RegisterType<UpdateAllDocumentsTagsViewModel>();
            builder.RegisterType<UpdateTagValuesViewModel>();
            builder.RegisterType<UpdatePermissionsViewModel>();
            builder.RegisterType<AddTagsViewModel>();
            builder.RegisterType<SubscribeViewModel>();
            builder.RegisterType<PreferencesViewModel>();
            builder.RegisterType<ChangeMyPasswordViewModel>();
            builder.RegisterType<ConnectionDetailsViewModel>();
            builder.RegisterType<ProgressUIViewModel>();
            builder.RegisterType<CheckOutViewModel>();
            builder.RegisterType<RenameFavouritesViewModel>();
            builder.RegisterType<RenameDocumentViewModel>();
            builder.RegisterType<AddFolderToTemplateViewModel>();
            builder.RegisterType<CreateNewTemplateViewModel>();
            builder.RegisterType<RequestedTagsViewModel>();
            builder.RegisterType<EditTemplateFolderViewModel>();
            builder.RegisterType<EditTemplateDocumentViewModel>();
            builder.RegisterType<ExtensionManagerViewModel>();
            builder.RegisterType<ConfirmationViewModel>();
            builder.RegisterType<LogoConfirmationViewModel>();
            builder.RegisterType<LogoInformationViewModel>();
            builder.RegisterType<VersionHistoryViewModel>();
            builder.RegisterType<InformationViewModel>();
            builder.RegisterType<CheckInUnchangedViewModel>();
            builder.RegisterType<FolderColumnsViewModel>();
            builder.RegisterType<FolderColumnsControlViewModel>();
            builder.RegisterType<SaveViewViewModel>();
            builder.RegisterType<RenameViewViewModel>();
            builder.RegisterType<UndoLockOfChangedViewModel>();
            builder.RegisterType<PermissionsViewModel>();


            //helpers
            builder.RegisterType<GridSelectionHelper>()
                .SingleInstance();
            // This ConnectionHelper is not BrasaRio.Services.Concrete.Internal.ConnectionHelper,
            // because that namespace is not imported here. ServicesModule registers that other
            // type separately as IConnectionHelper.
            builder.RegisterType<ConnectionHelper>()
                .SingleInstance();
            builder.RegisterType<LoadErrorViewModel>();
            builder.RegisterType<LoadResultViewModel>();
            builder.RegisterType<AddPluginViewModel>();
            builder.RegisterType<ChooseOptionViewModel>();
            builder.RegisterType<EditShareViewModel>();
            // Unlike the grid-selection and connection helpers, the tag-value and search helpers
            // here are not singletons, so each consumer gets its own copy.
            builder.RegisterType<TagValueHelper>();
            builder.RegisterType<SearchHelper>();
            builder.RegisterType<CannotRestoreViewModel>();
            builder.RegisterType<FileInUseWarningViewModel>();
            builder.RegisterType<RepromptPasswordViewModel>();
            builder.RegisterType<OverwriteFileViewModel>();
            builder.RegisterType<SaveAsViewModel>();
            builder.RegisterType<SearchFileViewModel>();
            builder.RegisterType<LicenceManagerViewModel>();
            builder.RegisterType<EmailServerConfigurationViewModel>();
            builder.RegisterType<UsersAndGroupsViewModel>();
            builder.RegisterType<EditGroupViewModel>();
            builder.RegisterType<EditUserViewModel>();
            builder.RegisterType<TemplateManagerViewModel>();
            // One shared progress helper for the whole container, so progress set by one consumer
            // is read by every other holder of it.
            builder.RegisterType<ProgressHelper>()
                .SingleInstance();
            builder.RegisterType<TagManagerViewModel>();
            builder.RegisterType<EditTagViewModel>();
            builder.RegisterType<EditTagGroupViewModel>();
            builder.RegisterType<ChooseDocumentViewModel>();
            builder.RegisterType<OpenFileConfirmationViewModel>();
            builder.RegisterType<ReportViewModel>();
            builder.RegisterType<ReportParametersViewModel>();
            builder.RegisterType<SecondaryBreadCrumbsViewModel>();

            //PDFViewer
            builder.RegisterType<PDFPreviewViewModel>();
            builder.RegisterType<PDFQuickLookViewModel>();
            // Fully qualified because the MediaViewer namespace is not among this file's usings.
            builder.RegisterType<BrasaRio.Client.Core.Concrete.Components.MediaViewer.MediaViewerViewModel>();
            // Singleton, and distinct from
            // BrasaRio.Services.Concrete.Internal.RecentDocumentsHelper, which ServicesModule
            // registers by full name as a per-dependency type.
            builder.RegisterType<RecentDocumentsHelper>()
                .SingleInstance();

            // The tag-update and merge-tag view models are per-dependency, so each dialog or
            // control that injects one gets its own state.
            builder.RegisterType<UpdateTagsControlViewModel>();
            builder.RegisterType<MissingMergeTagsViewModel>();
            builder.RegisterType<MergeTagsControlViewModel>();
            builder.RegisterType<ErrorsMergeTagsViewModel>();

        }
    }
}
