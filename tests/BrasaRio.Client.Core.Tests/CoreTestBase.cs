using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using BrasaRio.Client.Components.Main;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Concrete.Helpers.Updater;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Modules;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Tests;

namespace BrasaRio.Client.Core.Tests
{
	/// <summary>
	/// The services tests' server stand-in and services, with the view models as 011's CoreModule registers them,
	/// the helpers as its ClientModule does, and window-less doubles of 011's own parts.
	/// </summary>
	public abstract class CoreTestBase : ServiceTestBase
	{
		protected readonly Dialogs Dialogs = new Dialogs();
		protected readonly Application Application = new Application();

		protected override void Register(ContainerBuilder builder)
		{
			builder.RegisterModule<CoreModule>();
			builder.Register(c => c.Resolve<MainViewModel>()).As<ITabsService>();
			builder.RegisterInstance(Dialogs).As<IDialogsService>();
			builder.RegisterInstance(Application).As<IApplicationService>();
			builder.RegisterType<Commands>().As<ICommandProvider>().SingleInstance();
			builder.RegisterType<Plugins>().As<IPluginManager>().As<IPrintHelper>().As<IMailHelper>().As<IExcelHelper>().SingleInstance();
			builder.RegisterType<CommandHelper>().SingleInstance();
			builder.RegisterType<AdministrationHelper>().SingleInstance();
			builder.RegisterType<AutoUpdateHelper>().SingleInstance();
			builder.RegisterType<HelpHelper>().SingleInstance();
		}

		/// <summary>
		/// A view model is built on a thread with a WPF dispatcher, as on the client's UI thread; Mono's WindowsBase
		/// has the dispatcher but cannot run what is posted to it (ObserveOnDispatcher), so those handlers never run here.
		/// </summary>
		protected T View<T>(params Autofac.Core.Parameter[] parameters)
		{
			_ = System.Windows.Threading.Dispatcher.CurrentDispatcher;
			return Get<T>(parameters);
		}

		protected MainViewModel Tabs => Get<MainViewModel>();

		/// <summary>The tab's selection changes, as the list view announces it.</summary>
		protected void Select(params ListViewItemElement[] items)
		{
			Tabs.ActiveSelection.Clear();
			items.ToList().ForEach(Tabs.ActiveSelection.Add);
			Get<IMessageHub>().Publish(new TabChangeRequest { Action = TabAction.SelectionChanged });
		}

		/// <summary>Waits for what an async command or message handler started.</summary>
		protected static new Task WaitFor(Func<bool> done) => ServiceTestBase.WaitFor(done, 200);

		/// <summary>Connects as the client's ConnectionHelper does, which announces the connection.</summary>
		protected new Task Connect() => Get<ConnectionHelper>().Connect(Options(), System.Threading.CancellationToken.None);
	}
}
