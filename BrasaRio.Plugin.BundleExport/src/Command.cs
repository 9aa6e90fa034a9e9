/*
 * Wraps a delegate as a WPF ICommand whose availability is fixed when it is built, so bound
 * buttons are enabled or disabled once and stay that way.
 */
using System;
using System.Windows.Input;

namespace BrasaRio.Plugin.BundleExport
{
    /// <summary>
    /// Command bound from the views; runs its action with the command parameter.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action<object> execute;
        private readonly bool canExecute;

        public Command(Action<object> execute, bool canExecute = true)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Handlers are thrown away, so this event never fires and the UI never asks CanExecute
        /// again.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute;
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}
