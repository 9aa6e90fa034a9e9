/*
 * Chooses a DataGridRow style for each list item from its checkout state and the
 * highlight-checkout preference. When the item carries its own colour strings, it wraps that
 * choice in a new style that adds background and foreground brushes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrasaRio.Client.Helpers;

public class HighlightCheckoutStyleSelector : StyleSelector
{
    private readonly ColorsHelper colorsHelper;

    public Style IsCheckedOutToCurrentUser { get; set; }

    public Style NotCheckedOut { get; set; }

    public Style IsCheckedOutToAnotherUser { get; set; }

    public Style AppendFileSelection { get; set; }

    public HighlightCheckoutStyleSelector()
    {
        // The colour converter comes from the Autofac container, so the container must be built
        // before XAML creates this selector.
        colorsHelper = Autofac.ResolutionExtensions
                              .Resolve<ColorsHelper>(Code.ServiceProviders.Container);
    }

    public override Style SelectStyle(object item, DependencyObject container)
    {
        // An item of any other type throws InvalidCastException.
        Core.Models.ListViewItemElement listViewItemElement = (Core.Models.ListViewItemElement)item;

        if (!string.IsNullOrEmpty(listViewItemElement.ForegroundColor) || 
            !string.IsNullOrEmpty(listViewItemElement.BackgroundColor))
        {

            // The second constructor argument is the base style. A coloured row keeps the checkout
            // style's setters and overrides only the brushes, and a new style is built on every
            // call.
            Style style = new Style(typeof(DataGridRow), listViewItemElement.CheckedOutToMe && PreferencesHelper.IsHighlightCheckoutValue ? IsCheckedOutToCurrentUser : listViewItemElement.IsCheckedOut && PreferencesHelper.IsHighlightCheckoutValue ? IsCheckedOutToAnotherUser : NotCheckedOut);

            if (!string.IsNullOrEmpty(listViewItemElement.BackgroundColor))
            {
                style.Setters.Add(new Setter(Control.BackgroundProperty,
                            new SolidColorBrush(colorsHelper.ConvertColor(listViewItemElement.BackgroundColor, true))));
            }

            if (!string.IsNullOrEmpty(listViewItemElement.ForegroundColor))
            {
                style.Setters.Add(new Setter(Control.ForegroundProperty,
                            new SolidColorBrush(colorsHelper.ConvertColor(listViewItemElement.ForegroundColor, false))));
            }

            return style;

        }

        // With the preference off, every uncoloured row gets NotCheckedOut, whatever its checkout
        // state.
        return listViewItemElement.CheckedOutToMe && PreferencesHelper.IsHighlightCheckoutValue ? IsCheckedOutToCurrentUser : listViewItemElement.IsCheckedOut && PreferencesHelper.IsHighlightCheckoutValue ? IsCheckedOutToAnotherUser : NotCheckedOut;
    }
}
