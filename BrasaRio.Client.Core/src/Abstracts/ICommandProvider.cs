using System;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Abstracts
{
    /// <summary>
    /// Hands view models the clipboard commands and builds relay commands from delegates.
    /// </summary>
    public interface ICommandProvider
    {
        ICommand Copy { get; }
        ICommand Cut { get; }
        ICommand Paste { get; }
        ICommand SelectAll { get; }

        IRelayCommand CreateRelayCommand(Action<object> execute);

        IRelayCommand CreateRelayCommand(Predicate<object> canExecute, Action<object> execute);
    }
}
