using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;
using TriggerAction = System.Windows.Interactivity.TriggerAction;

namespace BrasaRio.Client.Helpers
{
    /// <summary>
    /// Runs Command when its trigger fires. The parameter is the event arguments turned by
    /// EventArgsConverter when one is set, else the arguments themselves when PassEventArgsToCommand
    /// is true, else CommandParameter.
    /// </summary>
    public class EventToCommand : TriggerAction
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(EventToCommand), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(EventToCommand), new PropertyMetadata(null));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public bool PassEventArgsToCommand { get; set; }

        public IEventArgsConverter EventArgsConverter { get; set; }

        protected override void Invoke(object parameter)
        {
            // The action is not part of the element tree, so a binding without a source of its own
            // is given the element's data context as its source.
            if (BindingOperations.GetBinding(this, CommandProperty) is Binding binding && binding.Source == null
                && binding.ElementName == null && binding.RelativeSource == null && AssociatedObject is FrameworkElement element)
                BindingOperations.SetBinding(this, CommandProperty, new Binding { Path = binding.Path, Source = element.DataContext });

            var commandParameter = EventArgsConverter != null
                ? EventArgsConverter.Convert(parameter, CommandParameter)
                : PassEventArgsToCommand ? parameter : CommandParameter;
            if (Command != null && Command.CanExecute(commandParameter))
                Command.Execute(commandParameter);
        }
    }
}
