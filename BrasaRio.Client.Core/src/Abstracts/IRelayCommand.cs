using System.Windows.Input;

namespace BrasaRio.Client.Core.Abstracts
{
    /// <summary>
    /// A command whose CanExecuteChanged can be raised by its owner.
    /// </summary>
    public interface IRelayCommand : ICommand
    {
        void RaiseCanExecuteChanged();
    }
}
