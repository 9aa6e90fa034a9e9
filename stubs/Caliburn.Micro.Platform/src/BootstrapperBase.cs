// Stand-in of Caliburn.Micro's BootstrapperBase (WPF platform part) for building and running the BrasaRio
// client without the unserved Caliburn.Micro package. Initialize puts the application's assembly among the
// view sources, hands the served core the dispatcher (PlatformProvider), runs Configure, points IoC at
// GetInstance/GetAllInstances/BuildUp, and calls OnStartup when the application starts.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        private readonly bool useApplication;
        private bool isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            this.useApplication = useApplication;
        }

        public void Initialize()
        {
            if (isInitialized)
                return;
            isInitialized = true;

            PlatformProvider.Current = new XamlPlatformProvider();
            var assembly = GetType().Assembly;
            if (!AssemblySource.Instance.Contains(assembly))
                AssemblySource.Instance.Add(assembly);

            if (useApplication && Application.Current != null)
                Application.Current.Startup += OnStartup;

            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
        }

        protected virtual void Configure()
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        protected virtual object GetInstance(Type service, string key) => Activator.CreateInstance(service);

        protected virtual IEnumerable<object> GetAllInstances(Type service) => new[] { Activator.CreateInstance(service) };

        protected virtual void BuildUp(object instance)
        {
        }

        protected void DisplayRootViewFor<TViewModel>(IDictionary<string, object> settings = null)
        {
            DisplayRootViewFor(typeof(TViewModel), settings);
        }

        protected void DisplayRootViewFor(Type viewModelType, IDictionary<string, object> settings = null)
        {
            var windowManager = (IWindowManager)IoC.GetInstance(typeof(IWindowManager), null);
            windowManager.ShowWindow(IoC.GetInstance(viewModelType, null), null, settings);
        }
    }
}
