using System;
using System.Windows;
using System.Windows.Interactivity;

namespace BrasaRio.Client.Helpers;

/// <summary>
/// Interactivity trigger that runs its actions when a chosen routed event is raised. The handler
/// goes on the associated FrameworkElement or, when attached to a behavior, on that behavior's
/// element.
/// </summary>
public class RoutedEventTrigger : EventTriggerBase<DependencyObject>
{
	public RoutedEvent RoutedEvent { get; set; }

	protected override void OnAttached()
	{
		Behavior behavior = base.AssociatedObject as Behavior;
		FrameworkElement frameworkElement = base.AssociatedObject as FrameworkElement;
		if (behavior != null)
		{
			frameworkElement = ((IAttachedObject)behavior).AssociatedObject as FrameworkElement;
		}

		if (frameworkElement == null)
		{
			throw new ArgumentException("Routed Event trigger can only be associated to framework elements");
		}

		// RoutedEvent has to be set before attaching; otherwise no handler is added.
		if (RoutedEvent != null)
		{
			frameworkElement.AddHandler(RoutedEvent, new RoutedEventHandler(OnRoutedEvent));
		}
	}

	private void OnRoutedEvent(object sender, RoutedEventArgs args)
	{
		OnEvent(args);
	}

	protected override string GetEventName()
	{
		return RoutedEvent.Name;
	}
}
