/*
 * Lets styles and templates attach Interactivity behaviors and triggers. An InteractivityItems
 * element holding behaviors and triggers is placed inside an InteractivityTemplate. Setting the
 * attached Template property loads that template and copies its items into the target's
 * Interaction collections.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interactivity;
using TriggerBase = System.Windows.Interactivity.TriggerBase;
using TriggerCollection = System.Windows.Interactivity.TriggerCollection;

namespace BrasaRio.Client.Helpers;

public class InteractivityTemplate : DataTemplate
{
}

public class InteractivityItems : FrameworkElement
{
	public static readonly DependencyProperty TemplateProperty = DependencyProperty.RegisterAttached("Template", typeof(InteractivityTemplate), typeof(InteractivityItems), new PropertyMetadata(null, OnTemplateChanged));

	private List<Behavior> behaviors;

	private List<TriggerBase> triggers;

	public List<TriggerBase> Triggers
	{
		get
		{
			// The lists are created on first access, so XAML can add items to them without
			// assigning them first.
			return triggers ?? (triggers = new List<TriggerBase>());
		}
	}

	public List<Behavior> Behaviors
	{
		get
		{
			return behaviors ?? (behaviors = new List<Behavior>());
		}
	}

	public static InteractivityTemplate GetTemplate(DependencyObject obj)
	{
		return (InteractivityTemplate)obj.GetValue(TemplateProperty);
	}

	public static void SetTemplate(DependencyObject obj, InteractivityTemplate value)
	{
		obj.SetValue(TemplateProperty, value);
	}

	private static void OnTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		InteractivityTemplate interactivityTemplate = (InteractivityTemplate)e.NewValue;
		// Items are only ever added, so clearing or replacing the template leaves earlier items
		// attached.
		if (interactivityTemplate != null)
		{
			// The template is sealed before loading. Each LoadContent call builds fresh objects,
			// so every target gets its own behavior and trigger instances.
			interactivityTemplate.Seal();
			// The template's root element must be an InteractivityItems, or this cast throws.
			InteractivityItems obj = (InteractivityItems)interactivityTemplate.LoadContent();
			BehaviorCollection behaviors = Interaction.GetBehaviors(d);
			TriggerCollection triggers = Interaction.GetTriggers(d);
			foreach (Behavior behavior in obj.Behaviors)
			{
				behaviors.Add(behavior);
			}
			foreach (TriggerBase trigger in obj.Triggers)
			{
				triggers.Add(trigger);
			}
		}
	}
}
