/*
 * Attached property that scrolls an element's ScrollViewer back to the top when it is set to true.
 */
namespace BrasaRio.Client.Helpers;

using System.Windows;

public class GridScrollHelper
{
    public static readonly DependencyProperty IsNavigatingProperty = DependencyProperty.RegisterAttached("IsNavigating",
        typeof(bool),
        typeof(GridScrollHelper),
        new UIPropertyMetadata(default(bool), OnIsNavigatingPropertyChanged));

    public static bool GetIsNavigating(DependencyObject? obj)
    {
        return (bool)obj!.GetValue(IsNavigatingProperty);
    }

    public static void SetIsNavigating(DependencyObject? obj, bool value)
    {
        obj!.SetValue(IsNavigatingProperty, value);
    }

    /// <summary>
    /// Runs only when the value changes, so scrolling again needs a reset to false first. The
    /// target must be a UIElement, or the cast throws.
    /// </summary>
    private static void OnIsNavigatingPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if ((bool)e.NewValue)
        {
            Helpers.DragDropFramework.Utilities.GetScrollViewer((UIElement)d)?.ScrollToHome();
        }
    }
}
