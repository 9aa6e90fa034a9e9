/*
 * Starts the Caliburn.Micro client and wires it to an Autofac container. The constructor hooks the
 * three global exception sources and creates the Serilog logger, then calls Initialize, which runs
 * Configure to map view-model namespaces to view namespaces and build the container. Caliburn
 * later resolves objects through GetInstance, GetAllInstances and BuildUp, which all read that
 * container. OnStartup loads preferences to decide how much start-up detail to log, runs the
 * single-instance check, keeps the first argument and shows the shell. Non-fatal unhandled
 * exceptions are published as ErrorMessage on the message hub, while fatal ones are only logged.
 */
using System;
using Autofac;
using Caliburn.Micro;
using BrasaRio.Client.Code;
using BrasaRio.Client.Components.Shell;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Helpers;
using BrasaRio.Client.Modules;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models.Preferences;
using Serilog;
using Serilog.Context;
using Serilog.Events;
using ILogger = Serilog.ILogger;

namespace BrasaRio.Client
{
	public class Bootstrapper : BootstrapperBase
	{
		/// <summary>
		/// Built once in Configure; the resolution overrides and OnStartup all read it, so they
		/// depend on Initialize having run Configure first.
		/// </summary>
		private IContainer       container;
		/// <summary>
		/// Resolved once at the end of Configure so HandleException can publish errors without
		/// going back to the container.
		/// </summary>
		private IMessageHub      messageHub;

		/// <summary>
		/// The handlers and the logger are set up before Initialize, so they are already in place
		/// while Configure builds the container.
		/// </summary>
		public Bootstrapper()
			: base(true)
		{
			AppDomain.CurrentDomain.UnhandledException                +=  CurrentDomainOnUnhandledException;
			System.Windows.Application.Current.DispatcherUnhandledException  +=  DispatcherOnUnhandledException;
			System.Threading.Tasks.TaskScheduler.UnobservedTaskException +=  TaskSchedulerOnUnobservedTaskException;
			// This must come before Initialize because Configure registers this same instance as
			// ILogger, so assigning it later would leave injected services with a different
			// logger.
			Log.Logger                                       =  Logging.CreateLogger();

			Initialize();
		}

		/// <summary>
		/// Holds the first command-line argument and stays null when none is given; being static,
		/// other code can read it without a bootstrapper instance.
		/// </summary>
		public static string StartUpArg { get; set; }

		private void TaskSchedulerOnUnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
		{
			// GetBaseException passes the innermost exception rather than the task's wrapper, and
			// SetObserved then stops the runtime from escalating it further.
			HandleException(e.Exception.GetBaseException(), "Unhandled task scheduler exception", false);
			e.SetObserved();
		}

		private void DispatcherOnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			HandleException(e.Exception, "Unhandled dispatcher exception", false);
			// Marking it handled keeps the dispatcher and the application running after the error
			// has been reported.
			e.Handled = true;
		}

		private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// Only a terminating exception counts as fatal; if ExceptionObject is not an
			// Exception, the cast yields null.
			HandleException(e.ExceptionObject as Exception, "Unhandled application domain exception", e.IsTerminating);
		}

		private void HandleException(Exception exception, string message, bool fatal)
		{
			// Fatal errors are only logged, since the process is ending. Other errors go to the
			// message hub, except OperationCanceledException and its subclasses, which are dropped
			// silently.
			if (fatal)
				Log.Logger.Fatal(exception, message);
			else
				if (exception is OperationCanceledException == false)
					messageHub.Publish(new ErrorMessage {Exception = exception});
		}

		protected override void Configure()
		{
			// Caliburn.Micro related
			AssemblySource.Instance.Add(System.Reflection.Assembly.GetAssembly(typeof(LeftBarViewModel)));
			// Each mapping lets ViewLocator look for the view of a view model in a Core.Concrete
			// namespace under the matching Client namespace, so a view model in
			// Core.Concrete.Components.Tab is paired with a view in Client.Components.Tab.
			ViewLocator.AddNamespaceMapping("BrasaRio.Client.Core.Concrete.Components.TopBar", "BrasaRio.Client.Components.TopBar", "View");
			ViewLocator.AddNamespaceMapping("BrasaRio.Client.Core.Concrete.Components.Footer", "BrasaRio.Client.Components.Footer", "View");
			ViewLocator.AddNamespaceMapping("BrasaRio.Client.Core.Concrete.Components.Tab", "BrasaRio.Client.Components.Tab", "View");
			ViewLocator.AddNamespaceMapping("BrasaRio.Client.Core.Concrete.Components.Tab.LeftBar", "BrasaRio.Client.Components.Tab.LeftBar", "View");
			ViewLocator.AddNamespaceMapping("BrasaRio.Client.Core.Concrete.Dialogs", "BrasaRio.Client.Dialogs", "View");
			ViewLocator.AddNamespaceMapping("BrasaRio.Client.Core.Concrete.DialogsControls", "BrasaRio.Client.DialogsControls", "View");
			ViewLocator.AddNamespaceMapping("BrasaRio.Client.Core.Concrete.Components.FolderViewer", "BrasaRio.Client.Components.FolderViewer", "View");
			ViewLocator.AddNamespaceMapping("BrasaRio.Client.Core.Concrete.Components.MediaViewer", "BrasaRio.Client.Components.MediaViewer", "View");
			ViewLocator.AddNamespaceMapping("BrasaRio.Client.Core.Concrete.Components.PDFViewer", "BrasaRio.Client.Components.PDFViewer", "View");
			ViewLocator.AddNamespaceMapping("BrasaRio.Client.Core.Concrete.Components.NonRenderableViewer", "BrasaRio.Client.Components.NonRenderableViewer", "View");

			// Must be called before IContainer is builder
			var builder = new ContainerBuilder();
			// The injected ILogger is therefore the same object as the static Log.Logger.
			builder.RegisterInstance<ILogger>(Log.Logger);
			builder.RegisterModule<ServicesModule>();
			builder.RegisterModule<CoreModule>();
			builder.RegisterModule<ClientModule>();
			container = builder.Build();

			messageHub = container.Resolve<IMessageHub>();
		}

		protected override void OnStartup(object sender, System.Windows.StartupEventArgs e)
		{
			try
			{
				// Load is waited on synchronously because OnStartup is not async. If it fails, the
				// catch below logs the error and start-up continues without the start-up details.
				var p = container.Resolve<IPreferencesService>().Load().GetAwaiter().GetResult();
				// For Simple and Full the level stays at Information afterwards. WarningsAndErrors
				// is raised only briefly, inside ApplicationStartedUpLog.
				if ( p.Logging == LoggingType.Simple || p.Logging == LoggingType.Full )
					Logging.Switch.MinimumLevel = LogEventLevel.Information; // To log start-up details
				ApplicationStartedUpLog(p.Logging);
			}
			catch (Exception ex)
			{
				Log.Logger.Error(ex, "Error during getting preferences on startup");
			}

			// This runs before StartUpArg is set and receives the full argument array.
			container.Resolve<SingleInstanceHelper>().VerifySingleInstance(e.Args);
			if (e.Args.Length != 0)
				StartUpArg = e.Args[0];

			Log.Logger.Information("Client started");
			// The shell is resolved through GetInstance as the singleton registered in
			// ClientModule.
			DisplayRootViewFor<ShellViewModel>();
		}

		/// <summary>
		/// For the WarningsAndErrors setting, the level is raised around these entries and then lowered to
		/// Warning again.
		/// </summary>
		private void ApplicationStartedUpLog(LoggingType logging)
		{
			// Version       
			if (logging == LoggingType.WarningsAndErrors)
				Logging.Switch.MinimumLevel = LogEventLevel.Information; // To log start-up details

			var version   = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			var osVersion = System.Environment.OSVersion;
			// Only major, minor and build are kept, so an OS version of 10.0.19045.0 is logged as
			// 10.0.19045.
			var osi       = $"{osVersion.Version.Major}.{osVersion.Version.Minor}.{osVersion.Version.Build}";
			// This reports the bitness of the operating system, not of the running process.
			var bitProc   = Environment.Is64BitOperatingSystem ? "x64" : "x86"; // x64, x86                          
			var runtime   = System.Environment.Version;
			var runTime   = $"{runtime.Major}.{runtime.Minor}.{runtime.Build}";
			var current   = Environment.CurrentDirectory;
			var app       = AppDomain.CurrentDomain.BaseDirectory;
			var user      = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
			var appdata   = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
			Log.Logger.Information($"BrasaRio Client started up");
			// The doubled braces become literal single braces, so Serilog receives templates such
			// as {version} and stores each value as a named property.
			Log.Logger.Information($"Version: {{version}}", version);
			Log.Logger.Information($"OS: {{osVersion}} {{osArchitecture}}", osi, bitProc);
			Log.Logger.Information($".NET: {{dotNetVersion}}", runTime);
			Log.Logger.Information($"Current directory: {{currentDirectory}}", current);
			Log.Logger.Information($"User directory: {{userDirectory}}", user);
			Log.Logger.Information($"Data directory: {{dataDirectory}}", appdata);
			Log.Logger.Information($"Application directory: {{applicationDirectory}}", app);
			// This lowers the level back to Warning so that normal running logs only warnings and
			// errors again.
			if (logging == LoggingType.WarningsAndErrors)
				Logging.Switch.MinimumLevel =
					LogEventLevel.Warning;
		}
		protected override object GetInstance(Type service, string key)
		{
			// A null key resolves by type alone; any other key resolves the registration with that
			// name.
			return key != null ? container.ResolveNamed(key, service) : container.Resolve(service);
		}

		protected override System.Collections.Generic.IEnumerable<object> GetAllInstances(Type service)
		{
			// Asking Autofac for IEnumerable<T> returns every registration of T; for example, a
			// service IFoo becomes a request for IEnumerable<IFoo>.
			var enumerableType = typeof(System.Collections.Generic.IEnumerable<>).MakeGenericType(service);
			return container.Resolve(enumerableType) as System.Collections.Generic.IEnumerable<object>;
		}

		protected override void BuildUp(object instance)
		{
			// This fills the injectable properties of an object that was created outside the
			// container.
			container.InjectProperties(instance);
		}
	}
}
