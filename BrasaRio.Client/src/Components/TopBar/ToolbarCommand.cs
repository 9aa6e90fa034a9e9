/*
 * Wraps an existing ICommand as a toolbar button carrying an id, label, tooltip and icon, passing
 * CanExecute and Execute through to the wrapped command.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using BrasaRio.Client.Code;
using BrasaRio.Client.Core.Abstracts;

namespace BrasaRio.Client.Components.TopBar
{
    public class ToolbarCommand : RelayCommand, IToolbarCommand
    {
        #region properties

        public string Id { get; }
        public string Content { get; set; }
        public string Tooltip { get; set; }

        public int IconType { get; set; }
        public int IconLibrary { get; set; }
        public enum IconLibraries
        {
            Light, Regular, Modern, Entypo
        }

        #endregion

        #region ctor

        public ToolbarCommand(string id, ICommand command) : base(command.CanExecute, command.Execute)
        {
            Id = id;

            // IconLibrary stores an IconLibraries value cast to int, and each instance starts with
            // Light.
            IconLibrary = (int) IconLibraries.Light;
        }

        #endregion

        /// <summary>
        /// The new modifier hides the base member of the same name; clearing both delegates drops
        /// the references to the wrapped command's methods.
        /// </summary>
        public new void Dispose()
        {
            canExecute = null;
            execute = null;
        }
    }
}
