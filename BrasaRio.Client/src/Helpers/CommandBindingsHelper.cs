/*
 * Lets XAML attach a collection of model command bindings to any UIElement and turns each entry
 * into a WPF CommandBinding on that element. Setting the attached property runs
 * OnRegisterCommandBindingChanged, which maps each entry's ApplicationCommand to a built-in routed
 * command through GetCommandByName. Execute and CanExecute are then forwarded to the entry's own
 * command.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using BrasaRio.Client.Core.Models;
using CommandBinding = BrasaRio.Client.Core.Models.CommandBinding;
using ApplicationCommands = BrasaRio.Client.Core.Models.ApplicationCommands;

namespace BrasaRio.Client.Helpers
{
  public class CommandBindingsHelper
  {
    public static DependencyProperty RegisterCommandBindingsProperty =
      DependencyProperty.RegisterAttached("RegisterCommandBindings",
      typeof(ObservableCollection<CommandBinding>),
      typeof(CommandBindingsHelper),
      new PropertyMetadata(null, OnRegisterCommandBindingChanged));

    public static void SetRegisterCommandBindings(UIElement element, ObservableCollection<CommandBinding> value)
    {
      element?.SetValue(RegisterCommandBindingsProperty, value);
    }

    public static ObservableCollection<CommandBinding> GetRegisterCommandBindings(UIElement element)
    {
      return (ObservableCollection<CommandBinding>)element?.GetValue(RegisterCommandBindingsProperty);
    }
    /// <summary>
    /// Only the entries present when the property is set are wired. Later changes to the collection
    /// are not observed, and bindings added for an earlier value stay on the element. Non-UIElement
    /// targets and values of other types are ignored.
    /// </summary>
    private static void OnRegisterCommandBindingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      UIElement element = sender as UIElement;
      if (element is not null)
      {
        if (e.NewValue is ObservableCollection<CommandBinding> commandBindings)
        {
          foreach (CommandBinding command in commandBindings)
          {
            Core.Models.CommandBinding binding = command;
            System.Windows.Input.CommandBinding commandBinding = new System.Windows.Input.CommandBinding(
              GetCommandByName(command.ApplicationCommand),
              (o, args) => { binding.Command.Execute(o); },
              (o, args) => { args.CanExecute = binding.Command.CanExecute(o); });
            element.CommandBindings.Add(commandBinding);
          }
        }
      }
    }

    /// <summary>
    /// Only Paste, Copy and SelectAll are mapped; any other value throws from inside the
    /// property-changed callback.
    /// </summary>
    private static ICommand GetCommandByName(Core.Models.ApplicationCommands applicationCommand)
    {
      return applicationCommand switch
      {
        ApplicationCommands.Paste => System.Windows.Input.ApplicationCommands.Paste,
        ApplicationCommands.Copy => System.Windows.Input.ApplicationCommands.Copy,
        ApplicationCommands.SelectAll => System.Windows.Input.ApplicationCommands.SelectAll,
        _ => throw new ArgumentOutOfRangeException(nameof(applicationCommand), applicationCommand, null)
      };
    }
  }
}
