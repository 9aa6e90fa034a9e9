/*
 * Registers the client's view models, helpers, dialogs and plugin services with Autofac for the
 * Bootstrapper's container. Types marked SingleInstance are shared by every consumer for the
 * container's lifetime, and the rest are created anew on each resolve. ITabsService and
 * IApplicationService are not built by the container but are read from ServiceProviders at resolve
 * time.
 */
using Autofac;
using Caliburn.Micro;
using BrasaRio.Client.Code;
using BrasaRio.Client.Components.Main;
using BrasaRio.Client.Components.Shell;
using BrasaRio.Client.Components.Tab;
using BrasaRio.Client.Controls;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Concrete.Helpers.LeftBar;
using BrasaRio.Client.Core.Concrete.Helpers.Updater;
using BrasaRio.Client.Dialogs;
using BrasaRio.Client.Dialogs.Notifications;
using BrasaRio.Client.Helpers;
using BrasaRio.Client.Plugins;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Modules
{
    public class ClientModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // No lifetime is given, so each resolve creates a new WindowManager.
            builder.RegisterType<WindowManager>().As<IWindowManager>();
            // A single shell instance means the root view and any code that resolves it share the
            // same state.
            builder.RegisterType<ShellViewModel>().SingleInstance();
            builder.RegisterType<MainAdapterViewModel>().As<MainAdapterViewModel>().SingleInstance();
            // The lambda runs on every resolve, so it returns whatever ServiceProviders.Tabs holds
            // at that moment, including a value set after the container was built.
            builder.Register(c => ServiceProviders.Tabs).As<ITabsService>();
            builder.RegisterType<DialogsService>().As<IDialogsService>();
            builder.Register(c => ServiceProviders.Application).As<IApplicationService>();
            // This is transient, so each tab gets its own adapter view model.
            builder.RegisterType<TabAdapterViewModel>();
            builder.RegisterType<CommandProvider>().As<ICommandProvider>().SingleInstance();
            builder.RegisterType<CommandHelper>().SingleInstance();
            builder.RegisterType<AdministrationHelper>().SingleInstance();
            builder.RegisterType<HistoryHelper>().SingleInstance();
            builder.RegisterType<ClipboardHelper>().SingleInstance();
            // MailHelper and PrintHelper are transient, so no state is carried from one use to the
            // next.
            builder.RegisterType<MailHelper>().As<IMailHelper>();
            builder.RegisterType<PrintHelper>().As<IPrintHelper>();
            builder.RegisterType<FileSystemWatcher>().SingleInstance();
            builder.RegisterType<MonitoringHelper>().SingleInstance();
            builder.RegisterType<RegexFilterHelper>().As<IRegexFilterHelper>();
            // Created when the container is built, so the idle re-prompt listens from the start.
            builder.RegisterType<IdleDetectorHelper>().SingleInstance().AutoActivate();
            builder.RegisterType<LeftBarHelper>().SingleInstance();
            // Registering SingleInstanceHelper as itself makes it resolvable by its concrete type,
            // which OnStartup uses.
            builder.RegisterType<SingleInstanceHelper>().As<SingleInstanceHelper>().SingleInstance();
            builder.RegisterType<LinkParserHelper>().As<LinkParserHelper>().SingleInstance();
            builder.RegisterType<ExcelHelper>().As<IExcelHelper>().SingleInstance();
            builder.RegisterType<ColorsHelper>().SingleInstance();
            builder.RegisterType<DriveHelper>().SingleInstance();
            builder.RegisterType<DataObjectHelper>().SingleInstance();
            builder.RegisterType<AppWindowHelper>().SingleInstance();
            builder.RegisterType<AutoUpdateHelper>().SingleInstance();
            builder.RegisterType<HelpHelper>().SingleInstance();
            // QuickLookViewModel and the three notification view models are transient, so each
            // notification or preview starts from a fresh instance.
            builder.RegisterType<QuickLookViewModel>();
            builder.RegisterType<NotificationErrorViewModel>();
            builder.RegisterType<NotificationWarningViewModel>();
            builder.RegisterType<NotificationGeneralViewModel>();
            // The plugin manager, API and services are singletons, so all consumers share one
            // plugin state.
            builder.RegisterType<PluginManager>().As<IPluginManager>().SingleInstance();
            builder.RegisterType<PluginExpanderViewModel>().SingleInstance();
            builder.RegisterType<PluginApi>().SingleInstance();
            builder.RegisterType<DownloadService>().SingleInstance();
            builder.RegisterType<PluginService>().As<IPluginService>().SingleInstance();
            builder.RegisterType<MetadataHelper>().As<IMetadataHelper>().SingleInstance();
            // Toolbar commands come from one shared provider, as commands do from the singleton
            // ICommandProvider above.
            builder.RegisterType<ToolbarCommandsProvider>().As<IToolbarCommandsProvider>().SingleInstance();
        }
    }
}
