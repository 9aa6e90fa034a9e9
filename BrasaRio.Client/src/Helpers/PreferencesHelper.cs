using System.Windows;
using BrasaRio.Services.Models.Preferences;

namespace BrasaRio.Client.Helpers;

/// <summary>
/// Copies two preference values from attached properties into static properties, so code without an
/// element can read them. Setting IsHighlightCheckout or PreferredDateFormat on an element updates
/// the matching static value through its change callback.
/// </summary>
public static class PreferencesHelper
{
	/// <summary>
	/// Change callbacks fire only when a value actually changes. Until some element's value differs
	/// from the metadata default (false, Local), the static mirrors keep their own initial values.
	/// </summary>
	public static readonly DependencyProperty IsHighlightCheckoutProperty = DependencyProperty.RegisterAttached("IsHighlightCheckout", typeof(bool), typeof(PreferencesHelper), new PropertyMetadata(false, IsHighlightCheckoutChanged));

	public static readonly DependencyProperty PreferredDateFormatProperty = DependencyProperty.RegisterAttached("PreferredDateFormat", typeof(DateFormatType), typeof(PreferencesHelper), new PropertyMetadata(DateFormatType.Local, PreferredDateFormatChanged));

	/// <summary>
	/// Shared by all elements; the last element whose value changed determines it.
	/// </summary>
	public static bool IsHighlightCheckoutValue { get; set; }

	public static DateFormatType PreferredDateFormatValue { get; set; }

	public static bool GetIsHighlightCheckout(DependencyObject element)
	{
		return (bool)element.GetValue(IsHighlightCheckoutProperty);
	}

	public static void SetIsHighlightCheckout(DependencyObject element, bool value)
	{
		element.SetValue(IsHighlightCheckoutProperty, value);
	}

	private static void IsHighlightCheckoutChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
	{
		IsHighlightCheckoutValue = (bool)e.NewValue;
	}

	public static DateFormatType GetPreferredDateFormat(DependencyObject element)
	{
		return (DateFormatType)element.GetValue(PreferredDateFormatProperty);
	}

	public static void SetPreferredDateFormat(DependencyObject element, DateFormatType value)
	{
		element.SetValue(PreferredDateFormatProperty, value);
	}

	private static void PreferredDateFormatChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
	{
		PreferredDateFormatValue = (DateFormatType)e.NewValue;
	}
}
