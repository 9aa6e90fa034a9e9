/*
 * Window for a quick document preview, opened centred on screen, whose bounds are bound two-way to
 * the view model's QuickLookBounds. On closing it saves those bounds, detaches the preview's data
 * context and clears its own bindings. Click handlers drive close, minimize and maximize from
 * buttons in the window's template.
 */
using System.Windows;
using System.Windows.Data;
using BrasaRio.Client.Core.Annotations;
using BrasaRio.Client.Helpers;

namespace BrasaRio.Client.Dialogs;

/// <inheritdoc />
[UsedImplicitly]
public partial class QuickLookView
{
    /// <inheritdoc />
    public QuickLookView()
    {
        InitializeComponent();
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        SetBinding(WindowBoundsHelper.BoundsProperty,
            new Binding(nameof(QuickLookViewModel.QuickLookBounds))
            {
                Mode = BindingMode.TwoWay
            });
    }

    /// <inheritdoc />
    protected override void OnWindowClosing()
    {
        base.OnWindowClosing();

        // Saved before ClearAllBindings runs, while the window is still bound.
        WindowBoundsHelper.SaveWindowBounds(this);

        // explicitly remove any attached data context to permit early release of resources
        Preview.DataContext = null;

        // Detaches the window from the view model, so it stops updating QuickLookBounds.
        BindingOperations.ClearAllBindings(this);
    }


    private void CloseClick(object sender, RoutedEventArgs e)
    {
        // The button must sit in the window's control template; any other templated parent makes
        // this cast fail.
        var window = (Window)((FrameworkElement)sender).TemplatedParent;
        window.Close();
    }

    private void MinimizeClick(object sender, RoutedEventArgs e)
    {
        var window = (Window)((FrameworkElement)sender).TemplatedParent;
        window.WindowState = WindowState.Minimized;
    }

    private void MaximizeRestoreClick(object sender, RoutedEventArgs e)
    {
        var window = (Window)((FrameworkElement)sender).TemplatedParent;
        // Normal becomes Maximized; Maximized or Minimized becomes Normal.
        window.WindowState = window.WindowState == WindowState.Normal
            ? WindowState.Maximized
            : WindowState.Normal;
    }
}
