using System.Windows;
using System.Windows.Controls;
using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Helpers;

/// <summary>
/// Applies the "SeparatorStyle" resource, looked up from the container, to MenuSeparator items, and
/// gives all other items the base selector's result.
/// </summary>
public class SeparatorStyleSelector : StyleSelector
{
	public override Style SelectStyle(object item, DependencyObject container)
	{
		if (item is MenuSeparator)
		{
			return (Style)((FrameworkElement)container).FindResource("SeparatorStyle");
		}

		return base.SelectStyle(item, container);
	}
}
