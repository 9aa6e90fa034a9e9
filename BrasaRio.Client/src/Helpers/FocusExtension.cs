/*
 * Attached boolean property for moving focus from bindings or styles. Setting it to true queues a
 * focus request for the element. Setting it to false clears keyboard focus, but only if the
 * element currently has focus.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace BrasaRio.Client.Helpers;

public static class FocusExtension
{
	#region Public Fields and properties

	public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusExtension), new UIPropertyMetadata(false, null, OnCoerceValue));


	public static bool GetIsFocused(DependencyObject obj) => (bool)obj.GetValue(IsFocusedProperty);

	public static void SetIsFocused(DependencyObject obj, bool value) => obj.SetValue(IsFocusedProperty, value);

	/// <summary>
	/// This is the coerce callback, so it runs on every set, not only on changes, and it returns
	/// the value unchanged. The target must be a UIElement, or the casts throw.
	/// </summary>
	private static object OnCoerceValue(DependencyObject d, object baseValue)
	{
		if ((bool)baseValue)
		{
			// The focus request goes through the dispatcher at Input priority instead of being
			// made inside the coercion callback.
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(delegate
			{
				((UIElement)d).Focus();
				Keyboard.Focus((UIElement)d); // to set keyboard focus
			}));
		}
		else if (((UIElement)d).IsFocused)
		{
			Keyboard.ClearFocus();
		}

		return baseValue;
	}

	#endregion
}
