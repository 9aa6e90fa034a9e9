// Stand-in of Caliburn.Micro's IWindowManager and WindowManager (WPF platform part) for building and
// running the BrasaRio client without the unserved Caliburn.Micro package. The model's view is located,
// joined to the model and shown: a Window as it is, any other view inside a new Window. The model is
// activated when shown, asked before the window closes (IGuardClose) and deactivated when it has closed.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);

        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        /// <summary>
        /// Set on a window whose model has already agreed to close, so Closing does not ask again.
        /// </summary>
        internal static readonly DependencyProperty CloseAgreedProperty =
            DependencyProperty.RegisterAttached("CloseAgreed", typeof(bool), typeof(WindowManager), new PropertyMetadata(false));

        internal static readonly DependencyProperty IsDialogProperty =
            DependencyProperty.RegisterAttached("IsDialog", typeof(bool), typeof(WindowManager), new PropertyMetadata(false));

        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            return CreateWindow(rootModel, true, context, settings).ShowDialog();
        }

        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, false, context, settings).Show();
        }

        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = ViewLocator.LocateForModel(rootModel, context);
            var window = view as Window;
            if (window == null)
            {
                window = new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
                window.SetValue(View.IsGeneratedProperty, true);
                if (isDialog)
                {
                    var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
                    if (owner != null && owner != window)
                    {
                        window.Owner = owner;
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    else
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }

            ViewModelBinder.Bind(rootModel, view, context);
            if (rootModel is IHaveDisplayName && BindingOperations.GetBindingBase(window, Window.TitleProperty) == null)
                window.SetBinding(Window.TitleProperty, new Binding(nameof(IHaveDisplayName.DisplayName)) { Source = rootModel, Mode = BindingMode.OneWay });

            window.SetValue(IsDialogProperty, isDialog);
            ApplySettings(window, settings);
            Conduct(rootModel, window);
            (rootModel as IActivate)?.ActivateAsync();
            return window;
        }

        /// <summary>
        /// Each setting is a property of the window set by name, e.g. "Owner".
        /// </summary>
        private static void ApplySettings(Window window, IDictionary<string, object> settings)
        {
            if (settings == null)
                return;

            foreach (var setting in settings)
                window.GetType().GetProperty(setting.Key, BindingFlags.Public | BindingFlags.Instance)?.SetValue(window, setting.Value);
        }

        private static void Conduct(object model, Window window)
        {
            window.Closing += async (sender, e) =>
            {
                if (!(model is IGuardClose guard) || (bool)window.GetValue(CloseAgreedProperty))
                    return;

                // An answer given at once decides this close; a later one closes the window again,
                // since a window cannot be closed while it is closing.
                var canClose = guard.CanCloseAsync();
                if (canClose.IsCompleted)
                {
                    e.Cancel = !await canClose;
                    return;
                }

                e.Cancel = true;
                if (await canClose)
                {
                    window.SetValue(CloseAgreedProperty, true);
                    window.Close();
                }
            };

            if (model is IDeactivate deactivatable)
            {
                var closed = false;
                window.Closed += (sender, e) =>
                {
                    closed = true;
                    deactivatable.DeactivateAsync(true);
                };
                // A model closed from elsewhere (its conductor) closes its window too.
                deactivatable.Deactivated += (sender, e) =>
                {
                    if (e.WasClosed && !closed)
                    {
                        closed = true;
                        window.SetValue(CloseAgreedProperty, true);
                        window.Close();
                    }

                    return System.Threading.Tasks.Task.CompletedTask;
                };
            }
        }
    }
}
