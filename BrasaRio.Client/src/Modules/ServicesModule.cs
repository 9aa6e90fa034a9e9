/*
 * Registers the data layer: WebDAV client helpers and converters, then the application services.
 * Most services are registered with As<Interface>(), which makes them resolvable only through that
 * interface and not by their concrete class. Converters, the WebDAV and property-find helpers, the
 * message hub, the file-system helper, the preview service and the check-in/check-out and tag
 * reader/writer helpers are singletons, shared by everything that injects them. Every other
 * registration yields a new instance per resolve. The DateConverter and SearchHelper aliases fix
 * those short names to the WebDavClient types for the whole file.
 */
using Autofac;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Helpers;
using BrasaRio.Services;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Concrete;
using BrasaRio.Services.Concrete.Administration;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Concrete.Internal.Tags;
using BrasaRio.WebDavClient.Abstracts;
using BrasaRio.WebDavClient.Concrete;
using BrasaRio.WebDavClient.Concrete.Converters;
using BrasaRio.WebDavClient.Concrete.Internal;
using DateConverter = BrasaRio.WebDavClient.Concrete.Converters.DateConverter;
using SearchHelper = BrasaRio.WebDavClient.Concrete.Internal.SearchHelper;

namespace BrasaRio.Client.Modules
{
    /// <summary>
    /// Autofac module for services; it is loaded alongside CoreModule, and some type names recur
    /// between the two with different namespaces.
    /// </summary>
    public class ServicesModule : Module
    {
        /// <summary>
        /// The order here does not affect construction, because Autofac resolves constructor
        /// dependencies on demand. It matters only when the same service is registered more than
        /// once, in which case the last one wins.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // WebDavClient
            builder.RegisterType<LicenseHelper>();
            builder.RegisterType<EmailConfigurationHelper>();
            builder.RegisterType<CryptographyHelper>();
            builder.RegisterType<SharesHelper>();
            builder.RegisterType<AdministratorHelper>();
            builder.RegisterType<UserManagementHelper>();
            // Exposed only as IClientFactory. Resolving ClientFactory by its concrete type would
            // fail, because As replaces the default self registration.
            builder.RegisterType<ClientFactory>()
                .As<IClientFactory>();
            builder.RegisterType<DetailsHelper>();

            // Converters are shared singletons, so any state they keep is seen by every consumer
            // and by every thread that uses them.
            builder.RegisterType<TagValueConverter>()
                .SingleInstance();

            builder.RegisterType<TagPropertyConverter>()
                .SingleInstance();

            // WebDavHelper, both property-find helpers, the WebDAV SearchHelper and TagHelper are
            // all single shared instances.
            builder.RegisterType<WebDavHelper>()
                .SingleInstance();

            builder.RegisterType<PropertyFindHelper>()
                .SingleInstance();

            builder.RegisterType<BatchPropertyFindHelper>()
                .SingleInstance();

            // Through the file's alias, this is
            // BrasaRio.WebDavClient.Concrete.Internal.SearchHelper. The Services-layer
            // SearchHelper is registered separately by full name below, and the two are distinct
            // types.
            builder.RegisterType<SearchHelper>()
                .SingleInstance();

            builder.RegisterType<TagHelper>()
                .SingleInstance();

            // Not a singleton, so each consumer gets its own XML document helper.
            builder.RegisterType<XmlDocumentHelper>();

            // Services

            builder.RegisterType<MessageHub>()
                .As<IMessageHub>()
                .SingleInstance();

            // Without SingleInstance, each consumer of IConnectionsService gets its own service
            // object. Anything that must be shared across consumers has to live in a singleton
            // dependency.
            builder.RegisterType<ConnectionsService>()
                .As<IConnectionsService>();

            builder.RegisterType<FoldersService>()
                .As<IFoldersService>();

            builder.RegisterType<DocumentsService>()
                .As<IDocumentsService>();

            builder.RegisterType<FavoritesService>()
                .As<IFavoritesService>();

            builder.RegisterType<RecentDocumentsService>()
                .As<IRecentDocumentsService>();

            builder.RegisterType<VersionService>()
                .As<IVersionService>();

            builder.RegisterType<HistoryService>()
                .As<IHistoryService>();

            builder.RegisterType<CacheHelper>()
                .As<ICacheHelper>();

            // A singleton behind an interface: every IFileSystemHelper consumer shares one object.
            builder.RegisterType<FileSystemHelper>()
                .As<IFileSystemHelper>()
                .SingleInstance();

            // A new IContext is built per resolve, so two services injected at the same time each
            // hold their own context instance.
            builder.RegisterType<Context>()
                .As<IContext>();

            builder.RegisterType<ClientService>()
                .As<IClientService>();

            builder.RegisterType<SubscriptionsService>()
                .As<ISubscriptionsService>();

            builder.RegisterType<MasterDocumentsService>()
                .As<IMasterDocumentsService>();

            builder.RegisterType<CredentialHelper>()
                .As<ICredentialHelper>();

            // Fully qualified to select the Services-layer helper. It coexists with the
            // client-layer ConnectionHelper that CoreModule registers by concrete type, and each
            // is reached by a different service type.
            builder.RegisterType<BrasaRio.Services.Concrete.Internal.ConnectionHelper>()
                .As<IConnectionHelper>();

            builder.RegisterType<PreferencesService>()
                .As<IPreferencesService>();

            builder.RegisterType<ViewsService>()
                .As<IViewsService>();

            builder.RegisterType<TrashService>()
                .As<ITrashService>();

            builder.RegisterType<MailService>()
                .As<IMailService>();

            builder.RegisterType<PrintService>()
                .As<IPrintService>();

            builder.RegisterType<ShareService>()
                .As<ISharesService>();

            builder.RegisterType<SearchService>()
                .As<ISearchService>();

            // These parse helpers are registered as their concrete types, so services depend on
            // the classes directly.
            builder.RegisterType<FoundObjectParseHelper>();
            builder.RegisterType<BrasaRio.Services.Concrete.Internal.SearchHelper>();
            builder.RegisterType<ViewsParseHelper>();
            builder.RegisterType<XmlParseHelper>();

            builder.RegisterType<MonitoredDocumentsService>()
                .As<IMonitoredDocumentsService>();

            // Through the alias, this is the WebDavClient DateConverter, registered per
            // dependency, unlike the singleton tag converters above.
            builder.RegisterType<DateConverter>();

            builder.RegisterType<PermissionsService>()
                .As<IPermissionsService>();

            // Full names select the Services.Concrete.Internal types. This RecentDocumentsHelper
            // is separate from the client singleton of the same short name in CoreModule.
            builder.RegisterType<BrasaRio.Services.Concrete.Internal.PreferencesHelper>();
            builder.RegisterType<BrasaRio.Services.Concrete.Internal.RecentDocumentsHelper>();
            builder.RegisterType<FavoritesHelper>();

            // The helper is a singleton while UiPreferencesService is per-dependency, so every
            // service instance works against the same helper state.
            builder.RegisterType<UiPreferencesHelper>()
                .SingleInstance();

            builder.RegisterType<UiPreferencesService>()
                .As<IUiPreferencesService>();

            builder.RegisterType<LicenceService>()
                .As<ILicenceService>();

            builder.RegisterType<EmailConfigurationService>()
                .As<IEmailConfigurationService>();

            builder.RegisterType<UsersAndGroupsService>()
                .As<IUsersAndGroupsService>();

            builder.RegisterType<TemplateService>()
                .As<ITemplateService>();

            builder.RegisterType<TagsAdminService>()
                .As<ITagsAdminService>();

            builder.RegisterType<TagsService>()
                .As<ITagsService>();

            builder.RegisterType<AccessService>()
                .As<IAccessService>();

            builder.RegisterType<AdminFoldersHelper>();

            // PreviewService is the only interface-registered service here that is also a
            // singleton, so all IPreviewService consumers share one instance.
            builder.RegisterType<PreviewService>()
                .As<IPreviewService>().SingleInstance();

            builder.RegisterType<ReportsService>()
                .As<IReportsService>();

            builder.RegisterType<NotificationHelper>()
                .As<INotificationHelper>();

            builder.RegisterType<PreviewHelper>()
                .As<IPreviewHelper>();

            builder.RegisterType<PluginPreferencesService>()
                .As<IPluginPreferencesService>();

            // Version, check-out and check-in helpers are container-wide singletons.
            builder.RegisterType<VersionServiceHelper>()
                .SingleInstance();

            builder.RegisterType<CheckOutHelper>()
                .SingleInstance();

            builder.RegisterType<CheckInHelper>()
                .SingleInstance();

            // Resolvable only as IPropertiesFinder, and a new instance is created per resolve.
            builder.RegisterType<PropertiesFinder>()
                .As<IPropertiesFinder>();

            // Tag writing and reading each go through one shared instance.
            builder.RegisterType<TagWriter>()
                .SingleInstance();

            builder.RegisterType<TagReader>()
                .SingleInstance();

            // Registered as its concrete type, with a new instance per resolve.
            builder.RegisterType<UsersAndGroupsHelper>();

        }
    }
}
