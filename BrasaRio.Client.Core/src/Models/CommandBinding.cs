/*
 * Maps an ApplicationCommands value to the ICommand bound to it.
 */
namespace BrasaRio.Client.Core.Models
{
    using System.Windows.Input;

    public class CommandBinding
    {
        public ApplicationCommands ApplicationCommand { get; set; }
        public ICommand Command { get; set; }
    }
}
