// Stand-in of Caliburn.Micro's XamlPlatformProvider (WPF platform part) for building and running the
// BrasaRio client without the unserved Caliburn.Micro package: the served core's Screen, Conductor and
// Execute reach the dispatcher, the views and their windows through it (TryCloseAsync closes the window).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public class XamlPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

        public bool InDesignMode => false;

        public bool PropertyChangeNotificationsOnUIThread => true;

        public void BeginOnUIThread(Action action) => dispatcher.BeginInvoke(action);

        public Task OnUIThreadAsync(Func<Task> action) =>
            dispatcher.CheckAccess() ? action() : dispatcher.InvokeAsync(action).Task.Unwrap();

        public void OnUIThread(Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        public object GetFirstNonGeneratedView(object view) =>
            view is Window window && (bool)window.GetValue(View.IsGeneratedProperty) ? window.Content : view;

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            if (!(view is FrameworkElement element))
                return;
            if (element.IsLoaded)
            {
                handler(element);
                return;
            }

            RoutedEventHandler loaded = null;
            loaded = (sender, e) =>
            {
                element.Loaded -= loaded;
                handler(element);
            };
            element.Loaded += loaded;
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            if (!(view is FrameworkElement element))
                return;

            EventHandler updated = null;
            updated = (sender, e) =>
            {
                element.LayoutUpdated -= updated;
                handler(element);
            };
            element.LayoutUpdated += updated;
        }

        /// <summary>
        /// Closes the window holding one of the model's views, once the model agrees; a dialog result
        /// is handed to a window shown as a dialog.
        /// </summary>
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            return async cancellationToken =>
            {
                var window = views.OfType<DependencyObject>().Select(v => v as Window ?? Window.GetWindow(v)).FirstOrDefault(w => w != null);
                if (window == null)
                    return;

                if (viewModel is IGuardClose guard && !await guard.CanCloseAsync(cancellationToken))
                    return;

                window.SetValue(WindowManager.CloseAgreedProperty, true);
                if (dialogResult != null && (bool)window.GetValue(WindowManager.IsDialogProperty))
                    window.DialogResult = dialogResult;
                else
                    window.Close();
            };
        }
    }
}
